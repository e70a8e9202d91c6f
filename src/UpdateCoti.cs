/*
 * Handles a MediatR command that overwrites a stored CATCoti with the values in the DTO and stamps
 * UpdatedAt.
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
    public class UpdateCoti
    {
        public class Command : IRequest<Response<Unit>>{
            public CATCotiDto Enquiry {get; set;}
        }
        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly IWebHostEnvironment _env;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IUserAccessor userAccessor, IWebHostEnvironment env, IMapper mapper)
            {
                _context = context;
                _userAccessor = userAccessor;
                _env = env;
                _mapper = mapper;
            }

            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // The mapping builds a new, untracked entity and no row is read first, so the key
                // taken from the DTO alone picks the row to change.
                var enquiryReq = _mapper.Map<Domain.CATCoti>(request.Enquiry);
                enquiryReq.UpdatedAt = DateTime.Now;
                // Update attaches it with every property marked modified, so each column,
                // CreatedAt included, gets the mapped value; if no row has that key,
                // SaveChangesAsync throws DbUpdateConcurrencyException.
                _context.Update(enquiryReq);
                await _context.SaveChangesAsync();

                return Response<Unit>.Ok(Unit.Value, "Registro actualizado exitosamente");
            }
        }
    }
}
