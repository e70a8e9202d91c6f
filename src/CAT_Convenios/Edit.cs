/*
 * Updates an agreement's editable fields while it is not yet approved, and recomputes the state of
 * type 1 agreements from the new discount. States 4 and 5 are locked because ChangeStatus has
 * already opened their account. The changed fields are amount, edition, description, exoneration,
 * discount, participants and dates; the stored type and code stay as they are.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using FluentValidation;
using Domain;
using MediatR;
using Persistence;
using Microsoft.EntityFrameworkCore;
using Application.DTOs;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;

namespace Application.CAT_Convenios
{
    public class Edit
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CATConveniosDto CATConvenios { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IWebHostEnvironment _env;
            private readonly string _filePath;

            public Handler(DataContext context,IWebHostEnvironment env, IOptions<FileSettings> config)
            {
                _context = context;
                _env = env;
                _filePath = config.Value.FilePath;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // A missing agreement returns a failure instead of throwing.
                var convenio = await _context.CATConvenios.FirstOrDefaultAsync(x => x.Id == request.CATConvenios.Id);

                if (convenio == null)
                {
                    return Result<Unit>.Failure("No se encontro el convenio que se quiere actualizar");
                }
                // Approved agreements, whether still owing (4) or settled (5), reject any edit.
                if (convenio.EstadoConvenio == 4 || convenio.EstadoConvenio == 5)
                {
                    return Result<Unit>.Failure("El convenio ha sido aprobado y no se puede modificar");
                }
                /* Informacion a actualizar */
                convenio.Monto = request.CATConvenios.Monto;
                convenio.CATEdicionesId = request.CATConvenios.CATEdicionesId;
                convenio.Descripcion = request.CATConvenios.Descripcion;
                convenio.PagoExoneracion = request.CATConvenios.PagoExoneracion;
                convenio.Descuento = request.CATConvenios.Descuento;
                convenio.Participantes = request.CATConvenios.Participantes;
                convenio.FechaInicio = request.CATConvenios.FechaInicio;
                convenio.FechaFinal = request.CATConvenios.FechaFinal;
                // The decision uses the stored TipoConvenio, not the request's. A type 1 agreement
                // at 100% goes to state 1 and any other discount to 2; other types keep their
                // current state.
                if (convenio.TipoConvenio == 1)
                {
                    if (convenio.Descuento == 100)
                    {
                        convenio.EstadoConvenio = 1;
                    }
                    else
                    {
                        convenio.EstadoConvenio = 2;
                    }
                }
                // A single save writes all changed fields together.
                await _context.SaveChangesAsync();

                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
