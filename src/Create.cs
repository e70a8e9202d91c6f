/*
 * Handles a MediatR command that stores a new agreement request: the DTO is mapped to a
 * CATSolicitudConvenio, stamped with creation and update times, added and saved, and the new
 * record's Id comes back as the response message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Application.Interfaces;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Persistence;

namespace Application
{
    public class Create
    {
        public class Command : IRequest<Response<Unit>>{
            public CATSolicitudConvenioDto Solicitud {get; set;}
        }
        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly IMapper _mapper;
            private readonly IWebHostEnvironment _env;
            private readonly string _filePath;
            public Handler(DataContext context, IUserAccessor userAccessor, IMapper mapper, IWebHostEnvironment env, IOptions<FileSettings> config)
            {
                _context = context;
                _userAccessor = userAccessor;
                _mapper = mapper;
                _env = env;
                _filePath = config.Value.FilePath;
            }

            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {   
                var newRecord = _mapper.Map<CATSolicitudConvenio>(request.Solicitud);
                // Both stamps come from DateTime.Now, which is local server time, taken in two
                // separate calls.
                newRecord.CreatedAt = DateTime.Now;
                newRecord.UpdatedAt = DateTime.Now;
                await _context.CATSolicitudConvenios.AddAsync(newRecord);
                await _context.SaveChangesAsync();

                // The Id is read after SaveChangesAsync, so a key generated by the database is
                // already set; it travels as text, e.g. "42", in the message and not in the value.
                return Response<Unit>.Ok(Unit.Value, $"{newRecord.Id.ToString()}");
            }
        }
    }
}
