/*
 * Creates an agreement once four checks pass: a session user exists, no agreement shares the same
 * entity, edition, dependency and request, and both the entity and the edition exist. The starting
 * state comes from the type and the discount. The row is saved once to get its Id, which is built
 * into a CodigoInstitucional code and saved by a second SaveChangesAsync. That code later becomes
 * the account number that ChangeStatus opens and ApplyPayment charges.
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
using Application.Interfaces;
using Application.Operaciones;
using Application.Toolbox;
using Application.DTOs;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;

namespace Application.CAT_Convenios
{
    public class Create
    {
        public class Command : IRequest<Response<Unit>>
        {
            public CATConveniosDto CATConvenios { get; set; }
        }

        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly IWebHostEnvironment _env;
            private readonly string _filePath;

            public Handler(DataContext context, IUserAccessor userAccessor,IWebHostEnvironment env, IOptions<FileSettings> config)
            {
                _context = context;
                _userAccessor = userAccessor;
                _env = env;
                _filePath = config.Value.FilePath;
            }

            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                
                // The username from the accessor must match a Users row; otherwise the request
                // fails before anything is read or written.
                if (_context.Users.FirstOrDefault(x => x.UserName == _userAccessor.GetUsername()) == null)
                {
                    return Response<Unit>.Fail(Unit.Value, "Debe de tener una sesion activa para realizar esta accion");
                }
                // An existing agreement that matches on all four of entity, edition, dependency
                // and request Id counts as a duplicate and stops the creation.
                if (_context.CATConvenios.Where(x=>x.MELRATRAEntidadIdEntidad==request.CATConvenios.MELRATRAEntidadIdEntidad).Where(x => x.CATEdicionesId == request.CATConvenios.CATEdicionesId).Where(w=>w.MELRATRADependenciaId== request.CATConvenios.MELRATRADependencia).Where(w=>w.CATSolicitudConvenios.Id== request.CATConvenios.SolicitudId).FirstOrDefault() != null)
                {
                    return Response<Unit>.Fail(Unit.Value, "Ya existe un registro existente con la informacion que quiere guardar");
                }
                if (await _context.MELRATRAEntidad.Where(x=>x.IdEntidad== request.CATConvenios.MELRATRAEntidadIdEntidad).FirstOrDefaultAsync() == null)
                {
                    return Response<Unit>.Fail(Unit.Value, "Entidad no encontrada");
                }
                if (await _context.CATEdiciones.Where(x => x.Id == request.CATConvenios.CATEdicionesId).FirstOrDefaultAsync() == null)
                {
                    return Response<Unit>.Fail(Unit.Value, "Edicion no encontrada");
                }

                string code = string.Empty;
                ToolBoxHelper helper = new ToolBoxHelper();
                SetOperaciones set = new SetOperaciones(_context, _userAccessor);
                // The agreement starts unpaid and without a code. EstadoConvenio is 1 for type 1
                // at a 100% discount, 2 for type 1 with any other discount, and 0 for other types.
                // CATSolicitudConvenios is loaded by SolicitudId and is null when none matches.
                var agreement = new Domain.CATConvenios
                {
                    Monto = request.CATConvenios.Monto,
                    Fecha = helper.todayDate(),
                    Pagado = false,
                    DocumentoContable = null,
                    CodigoInstitucional = null,
                    MELRATRAEntidadIdEntidad = request.CATConvenios.MELRATRAEntidadIdEntidad,
                    CATEdicionesId = request.CATConvenios.CATEdicionesId,
                    Participantes = request.CATConvenios.Participantes,
                    Descuento = request.CATConvenios.Descuento,
                    MELRATRADependenciaId = request.CATConvenios.MELRATRADependencia,
                    FechaInicio = request.CATConvenios.FechaInicio,
                    FechaFinal = request.CATConvenios.FechaFinal,
                    TipoConvenio = request.CATConvenios.TipoConvenio,
                    EstadoConvenio = request.CATConvenios.TipoConvenio == 1 ? request.CATConvenios.Descuento == 100 ? 1 :  2 : 0,
                    PagoExoneracion = request.CATConvenios.PagoExoneracion,
                    Descripcion = request.CATConvenios.Descripcion,
                    CATSolicitudConvenios = _context.CATSolicitudConvenios.Where(w => w.Id == request.CATConvenios.SolicitudId).FirstOrDefault(),
                };
                // This check runs after the entity is built but before Add, so a type 1 agreement
                // with a zero or negative discount stores nothing.
                if(request.CATConvenios.TipoConvenio == 1 && request.CATConvenios.Descuento <= 0)
                {
                    return Response<Unit>.Fail(Unit.Value, "El convenio debe tener un descuento mayor a 0");
                }
                _context.CATConvenios.Add(agreement);
                // The first save is needed so that agreement.Id holds the value used in the code
                // below.
                await _context.SaveChangesAsync(cancellationToken);
                // Ids below 10 get one leading zero. Id 7 with entity 12 and dependency 3 gives
                // the fixed prefix, then 07-12-3, then the year; Id 10 and above are used as they
                // are.
                code = agreement.Id < 10 ? string.Format("CONV-GALRONEX-0{0}-{1}-{2}-{3}", agreement.Id,agreement.MELRATRAEntidadIdEntidad,agreement.MELRATRADependenciaId, helper.todayDate().Year) : string.Format("CONV-GALRONEX-{0}-{1}-{2}-{3}", agreement.Id, agreement.MELRATRAEntidadIdEntidad, agreement.MELRATRADependenciaId, helper.todayDate().Year);
                // The row is reloaded by Id, with its edition and course, and the code is set on
                // that tracked instance.
                var agreementUpdate = await _context.CATConvenios.Where(x=>x.Id== agreement.Id).Include(x => x.CATEdiciones.CATCursos).FirstOrDefaultAsync();
                agreementUpdate.CodigoInstitucional = code;
                // A failure in this second save leaves the agreement from the first save stored
                // with a null CodigoInstitucional.
                await _context.SaveChangesAsync();
                return Response<Unit>.Ok(Unit.Value,"Registro creado exitosamente");
            }
        }
    }
}
