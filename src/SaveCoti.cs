/*
 * Handles a MediatR command that stores a new CATCoti for an existing CATConvenios row and sets
 * that row's EstadoConvenio to 3. If no such row exists, nothing is written and a failure response
 * is returned.
 */
using System;
using System.Linq;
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
    public class SaveCoti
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
                // This lookup is synchronous; SingleOrDefault gives null for an unknown Convenio
                // and throws if more than one row has that Id.
                var convenio = _context.CATConvenios.Where(w=> w.Id == request.Enquiry.Convenio).SingleOrDefault();

                if(convenio != null){
                    var enquiryReq = _mapper.Map<Domain.CATCoti>(request.Enquiry);
                    enquiryReq.CreatedAt = DateTime.Now;
                    enquiryReq.UpdatedAt = DateTime.Now;
                    await _context.Cotizaciones.AddAsync(enquiryReq);

                    // convenio is tracked by the context, so this change needs no Update call and
                    // is saved by the SaveChangesAsync below.
                    convenio.EstadoConvenio = 3;

                    // A single SaveChangesAsync writes the new row and the state change together,
                    // so either both are saved or neither is.
                    await _context.SaveChangesAsync();

                    return Response<Unit>.Ok(Unit.Value, "Registro creado exitosamente");
                }else{
                    return Response<Unit>.Fail(Unit.Value, "El convenio solicitado no existe");                    
                }
            }
        }
    }
}
