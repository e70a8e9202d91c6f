/*
 * Cancels a student's enrollment in a course edition, first in the database and then in Moodle.
 * Handle looks up the edition, removes the student's movements, account and inscription for that
 * edition's account, lowers the edition's CupoActual and saves. Only then does it find the Moodle
 * user by DPI and unenroll them. Because the save comes first, a Moodle failure returns Fail while
 * the local removal stays committed.
 */
using Application.Core;
using Application.ExternalServices;
using Application.Toolbox;
using Domain;
using MediatR;
using Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace Application.CuentaCorriente.Inscriptions
{
    public class UnEnrollment
    {
        public class Command : IRequest<Response<MediatR.Unit>>
        {
            /// <summary>
            /// Supplies AppUserId and CodigoCursoId; CodigoCursoId serves both as the edition Id
            /// and as the Moodle course id.
            /// </summary>
            public Application.DTOs.InscriptionsDto Suscription { get; set; }
        }

        public class Handler : IRequestHandler<Command, Response<MediatR.Unit>>
        {
            private readonly DataContext _context;
            private readonly Moodle _moodle;
            private readonly ToolBoxHelper _helper;
            public Handler(DataContext context, Moodle moodle)
            {
                _context = context;
                _moodle = moodle;
                _helper = new ToolBoxHelper();
            }

            public async Task<Response<MediatR.Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                /**
                 * Proceso de desmatriculacion interna */
                //Buscar la informacion de la edicion
                CATEdiciones edicion = await _context.CATEdiciones.Where(w => w.Id == request.Suscription.CodigoCursoId).SingleOrDefaultAsync(cancellationToken);

                //Revisar si existe la edicion
                if (edicion == null)
                {
                    return Response<MediatR.Unit>.Fail(Unit.Value, "No existe la edición de curso enviada.");
                }

                //Buscar los movimientos existentes
                List<Domain.CCTMovimiento> movimientos = await _context.CCTMovimiento.Where(w => w.IdCliente == request.Suscription.AppUserId && w.Cuenta == edicion.CodigoCuenta).ToListAsync(cancellationToken);

                // With no movements the request stops before anything is removed, even if an
                // account or inscription row exists.
                if (movimientos == null || movimientos.Count == 0)
                {
                    return Response<MediatR.Unit>.Fail(Unit.Value, "El usuario no tiene movimientos ni cuenta asignada.");
                }

                foreach (var item in movimientos)
                {
                    _context.CCTMovimiento.Remove(item);
                }

                //Buscar la cuente asignada
                CCTCuenta cuenta = await _context.CCTCuenta.Where(w => w.IdCliente == request.Suscription.AppUserId && w.Cuenta == edicion.CodigoCuenta).SingleOrDefaultAsync(cancellationToken);

                //Revisar si existe la cuenta
                if (cuenta != null)
                {
                    _context.CCTCuenta.Remove(cuenta);

                }

                CATInscripciones inscripcionActual = await _context.CATInscripciones.Where(w => w.AppUserId == request.Suscription.AppUserId && w.CATEdicionesId == request.Suscription.CodigoCursoId).SingleOrDefaultAsync(cancellationToken);
                // A missing inscription is skipped rather than treated as an error.
                if (inscripcionActual != null)
                {
                    _context.CATInscripciones.Remove(inscripcionActual);
                }

                // Runs whenever movements were found, even when no inscription or account row was
                // removed.
                edicion.CupoActual -= 1;

                // One save commits all removals and the quota change together, before any Moodle
                // call.
                await _context.SaveChangesAsync(cancellationToken);

                /***
                 * Proceso de desmatriculacion en Moodle */
                //Buscar el usuario para obtener su dpi (nombre de usuario en moodle)
                SGPersona user = await _context.SGPersona.Where(w => w.AppUserId == request.Suscription.AppUserId).SingleOrDefaultAsync(cancellationToken);
                // The 404 and 504 failures carry a JSON string with response and error fields as
                // their message.
                if (user == null)
                {
                    return Response<MediatR.Unit>.Fail(Unit.Value, JsonSerializer.Serialize(new{response = 404, error = "El usuario no se encuentra en la base de datos" }));
                }

                //Desmatricular
                try{
                string rawData = await _moodle.searchUserByDpi(user.DPI);
                // getIdUser turns Moodle's raw search reply into an id; only a positive id leads
                // to the unenroll call, otherwise the caller is told to unenroll by hand.
                int userid = _helper.getIdUser(rawData);
                if(userid > 0){
                    await _moodle.unEnrollStudentToCourse("5", userid.ToString(), request.Suscription.CodigoCursoId.ToString());
                }else{
                    return Response<MediatR.Unit>.Fail(Unit.Value, JsonSerializer.Serialize(new{response = 504, error = "El usuario debe desmatricularse de manera manual en Moodle."}));
                }
                }catch(Exception ex){
                    // Any exception from the search, the id parsing or the unenroll call is
                    // reported as a 504 with its message appended.
                    return Response<MediatR.Unit>.Fail(Unit.Value, JsonSerializer.Serialize(new{response = 504, error = "Ha ocurrido un error al comunicarse con el Aula Virtual, por favor desmatricule al usuario de manera manual. "+ex.Message}));
                }

                

                return Response<MediatR.Unit>.Ok(Unit.Value, "Se ha cancelado la inscripción del estudiante en el curso dado.");



            }
        }
    }
}
