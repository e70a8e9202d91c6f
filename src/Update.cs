/*
 * Saves edits to a CATSolicitudConvenio through a MediatR command. The handler maps the incoming
 * DTO onto a new entity with AutoMapper, marks it for update in the data context and saves, then
 * answers with a success message.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Persistence;
using Application.Core;
using System;
using AutoMapper;
using Domain;
using Application.DTOs;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;

namespace Application
{
    public class Update
    {
        public class Command : IRequest<Response<Unit>>
        {
            public CATSolicitudConvenioDto Solicitud { get; set; }
        }

        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private readonly DataContext _context;
            private readonly Interfaces.IUserAccessor _userAccessor;
            private readonly IMapper _mapper;
            private readonly IWebHostEnvironment _env;
            private readonly string _filePath;

            public Handler(
                DataContext context, 
                Interfaces.IUserAccessor userAccessor, 
                IMapper mapper, 
                IWebHostEnvironment env, 
                IOptions<FileSettings> config
            ) {
                _context = context;
                _userAccessor = userAccessor;
                _mapper = mapper;
                _env = env;
                _filePath = config.Value.FilePath;
            }

            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // The mapped entity is a fresh object, not one loaded from the database. Update
                // marks every property as modified, so any property the mapping leaves unset is
                // saved with its default value.
                var solicitud = _mapper.Map<CATSolicitudConvenio>(request.Solicitud);

                // Update tracks the entity as Modified when its key is set, or as Added when a
                // generated key is unset.
                _context.Update(solicitud);

                await _context.SaveChangesAsync();
                
                return Response<Unit>.Ok(Unit.Value, "Se ha actualizado la solicitud");
            }
        }
    }
}
