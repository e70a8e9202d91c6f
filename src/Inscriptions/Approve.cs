/*
 * Approves (Estado 1) or rejects (Estado -1) a pending preinscription as a MediatR command. The
 * handler loads the current user, the inscription with its edition, and the course, and refuses
 * unless the current user is the edition's assigned approver and the inscription is neither
 * approved nor rejected yet. Approval works out the inscription fee, lowering it by an active
 * exemption only when that exemption lists account opening, opens a CCTCuenta, records the charge
 * through SetOperaciones, then finds or creates the student's Moodle user and enrolls them with
 * retries. Rejection decrements the edition's CupoActual, and the tracked changes are saved
 * together at the end.
 */
using Application.Core;
using Application.DTOs;
using Application.ExternalServices;
using Application.Interfaces;
using Application.Operaciones;
using Application.Toolbox;
using Domain;
using FluentValidation;
using MailKit.Search;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Inscriptions
{
    public class Approve
    {
        /// <summary>
        /// Carries the ApproveDto whose Id selects the CATInscripciones row and whose Estado must
        /// be 1 or -1.
        /// </summary>
        public class Command : IRequest<Result<Unit>>
        {
            public ApproveDto Dto { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly Moodle _moodle;
            private readonly ToolBoxHelper _toolBox;
            public Handler(IUserAccessor userAccessor, DataContext context, Moodle moodle)
            {
                _userAccessor = userAccessor;
                _context = context;
                _moodle = moodle;
                // Built here rather than injected; the handler only uses its CheckConfMoodle and
                // getIdUser members.
                _toolBox = new ToolBoxHelper();
            }

            /// <summary>
            /// Precondition problems come back as Result failures with a message, while a failed
            /// Moodle lookup or enrollment after creation throws instead.
            /// </summary>
            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                //obtener usuario actual
                var currentUser = await _context.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername(), cancellationToken);

                // The user is matched by the username that IUserAccessor reports, so a session
                // whose name has no Users row is refused here.
                if (currentUser == null)
                {
                    return Result<Unit>.Failure("Debe de tener una sesión activa para realizar esta acción");
                }

                // Read once so the account's opening date, its last movement date and the
                // exemption year check all use the same moment.
                var now = DateTime.Now;
                // Becomes true only when the exemption's linked transactions contain the exact
                // entry "APERTURA DE CUENTA".
                bool applyToInscription = false;
                int userId = 0;

                // Checked before the request is validated, so a Moodle configuration problem also
                // blocks rejections, which never call Moodle.
                if (_toolBox.CheckConfMoodle() == false)
                {
                    return Result<Unit>.Failure("Se encontró un error con la configuración de Moodle, contacta al administrador");
                }

                // Any other value, such as 0 or 2, is refused before the database is touched.
                if (request.Dto.Estado != 1 && request.Dto.Estado != -1)
                {
                    return Result<Unit>.Failure("Valor de solicitud no válido");
                }

                // The edition is eagerly loaded because its AprobadoPor, CATCursosId and
                // CodigoCuenta are all read later.
                var inscription = await _context.CATInscripciones.Where(x => x.Id == request.Dto.Id).Include(c => c.CATEdiciones).FirstOrDefaultAsync(cancellationToken);

                if (inscription == null)
                {
                    return Result<Unit>.Failure("Preinscripción no encontrada");
                }

                var course = await _context.CATCursos.Where(x => x.Id == inscription.CATEdiciones.CATCursosId).FirstOrDefaultAsync(cancellationToken);

                if (course == null)
                {
                    return Result<Unit>.Failure("Curso no encontrado");
                }

                //verificar que la edicion cuente con un usuario aprobador seleccionado
                if (inscription.CATEdiciones.AprobadoPor == null)
                {
                    // The null check comes first so an edition without an approver gets its own
                    // message rather than the authorization one.
                    return Result<Unit>.Failure("Esta edición no cuenta con un usuario asignado para modificar solicitudes de preinscripción");
                }

                //verificar que el usuario actual sea el asignado para aprobar inscripciones de dicha edicion
                if (inscription.CATEdiciones.AprobadoPor != currentUser.Id)
                {
                    return Result<Unit>.Failure("No cuenta con autorización para realizar esta acción");
                }

                //verificar que la inscripcion no se encuentre aprobada
                if (inscription.Estado == 1)
                {
                    // Together with the rejected check below, only inscriptions whose Estado is
                    // neither 1 nor -1 go on to be processed.
                    return Result<Unit>.Failure("Esta solicitud ya fue aprobada");
                }

                //verificar que la inscripcion no se encuentre rechazada
                if (inscription.Estado == -1)
                {
                    return Result<Unit>.Failure("Esta solicitud ya fue rechazada");
                }

                // Fee charged to the new account; both exemption branches set it before the
                // account is built.
                decimal montoInscripcion = 0;

                if (request.Dto.Estado == 1)
                {
                    // Matches an exemption for the same student on any edition of the same course
                    // whose edition Year equals the current calendar year and whose Estado is 1;
                    // if several match, the first returned is used.
                    var hasExoneration = await _context.CCTExoneraciones
                   .Where(x => x.UserAlumnoId == inscription.AppUserId)
                   .Where(x => x.CATEdiciones.CATCursosId == inscription.CATEdiciones.CATCursosId)
                   .Where(x => x.CATEdiciones.Year == now.Year)
                   .Where(x => x.Estado == 1)
                   .FirstOrDefaultAsync(cancellationToken);

                    //verifica si la exoneracion aplica a apertura de cuenta o no
                    if (hasExoneration != null)
                    {
                        // The exemption's Transacciones value is an Id into
                        // CCTExoneracionesTransXCursos, whose own Transacciones text holds entries
                        // separated by ';'.
                        var transactions = await _context.CCTExoneracionesTransXCursos
                            .Where(x => x.Id == hasExoneration.Transacciones)
                            .FirstOrDefaultAsync(cancellationToken);

                        if (transactions != null)
                        {
                            if (!string.IsNullOrEmpty(transactions.Transacciones))//si tiene exoneraciones vinculadas
                            {
                                // For example "X;APERTURA DE CUENTA" splits into two entries and
                                // the second matches; the comparison is exact and case-sensitive,
                                // so spaces around a ';' prevent a match.
                                string[] linkedTransactions = transactions.Transacciones.Split(";");

                                if (linkedTransactions != null)
                                {
                                    for (int i = 0; i < linkedTransactions.Length; i++)
                                    {
                                        if (linkedTransactions[i] == "APERTURA DE CUENTA")
                                        {
                                            applyToInscription = true;
                                            break;
                                        }
                                    }
                                }

                            }
                        }

                        //cuotas de inscripcion
                        var feesInscription = await _context.CCTPlanCuotas
                            .Where(x => x.CATEdiciones.Id == inscription.CATEdiciones.Id)
                            .Where(x => x.CodigoTipoTransaccion == 1)
                            .FirstOrDefaultAsync(cancellationToken);

                        // The fee comes from the edition's first plan row with
                        // CodigoTipoTransaccion 1; without it approval fails even though an
                        // exemption was found.
                        if (feesInscription == null)
                        {
                            return Result<Unit>.Failure("No se encontraron cuotas configuradas para inscripción");
                        }
                        // Takes the exemption's porcentaje_de_solicitud as a percent of the fee. For
                        // example, 50 against a fee of 200 gives 100.
                        var porcenajeExoneracion = feesInscription.Monto * hasExoneration.porcentaje_de_solicitud / 100;
                        // The value from above is subtracted from the fee only when the exemption
                        // lists the account-opening transaction. With the example above, 200
                        // becomes 100. Otherwise the full fee is charged.
                        montoInscripcion = applyToInscription ? feesInscription.Monto - porcenajeExoneracion : feesInscription.Monto;//si la exoneracion aplica, restamos el porcentaje
                    }
                    else
                    {
                        // Same fee lookup as the exemption branch; with no exemption the full
                        // Monto is charged.
                        var feesInscription = await _context.CCTPlanCuotas
                           .Where(x => x.CATEdiciones.Id == inscription.CATEdiciones.Id)
                           .Where(x => x.CodigoTipoTransaccion == 1)
                           .FirstOrDefaultAsync(cancellationToken);

                        if (feesInscription == null)
                        {
                            return Result<Unit>.Failure("Esta edición no cuenta con cuotas configuradas para inscripción");
                        }

                        montoInscripcion = feesInscription.Monto;
                    }

                    //Actualiza estado
                    inscription.Estado = request.Dto.Estado;

                    //creacion de cuenta en la tabla CCTCuenta

                    var cuentaNueva = new CCTCuenta
                    {
                        IdCliente = inscription.AppUserId,
                        Cuenta = inscription.CATEdiciones.CodigoCuenta,
                        CodigoTipoCuenta = Convert.ToInt32(course.CodigoCurso.Substring(0, 2)),
                        FechaApertura = now,
                        SaldoInicial = montoInscripcion,
                        SaldoActual = montoInscripcion,
                        FechaUltimoMovimiento = now,
                        Descripcion = course.Nombre,
                        LimiteDeCredito = decimal.Zero,
                        diasPlazo = 0
                    };
                    // CodigoTipoCuenta is the integer in the first two characters of CodigoCurso,
                    // so "05ABC" gives 5; a code shorter than two characters throws
                    // ArgumentOutOfRangeException and non-digits throw FormatException. Both
                    // balances start at the fee worked out above.
                    _context.CCTCuenta.Add(cuentaNueva);

                    //Agregar movimientos de inscripcion o costo de inscripcion completo
                    var operacionesService = new SetOperaciones(_context, _userAccessor);
                    // Records the same amount used as the opening balance as a movement on the new
                    // account, tagged with the course code.
                    operacionesService.CreateMovement(inscription.AppUserId, cuentaNueva.Cuenta, 1, montoInscripcion, course.CodigoCurso, 0, 0);

                    //comienza integracion y matriculacion a Moodle

                    //obtener datos personales del alumno
                    var persona = await _context.SGPersona.Where(x => x.AppUserId == inscription.AppUserId).FirstOrDefaultAsync(cancellationToken);


                    // The person row supplies the DPI used to find the Moodle user; returning here
                    // skips the final SaveChangesAsync, so the Estado change and account added
                    // above are not saved by this handler.
                    if (persona == null)
                    {
                        return Result<Unit>.Failure("No se encontró la información de la persona asociada");
                    }

                    //verificar que el alumno tenga usuario de moodle
                    userId = _toolBox.getIdUser(await _moodle.searchUserByDpi(persona.DPI));

                    // A positive id from getIdUser means a Moodle user with this DPI already
                    // exists, so it is updated and enrolled instead of created.
                    if (userId > 0)
                    {
                        //actualiza la informacion del usuario en Moodle
                        await _moodle.updateMoodleUser(persona, userId);

                        // Up to three enrollment attempts with a two second pause after the first
                        // and second failures; the third failure is rethrown wrapping the last
                        // exception. The edition Id, not the course Id, is sent as the Moodle
                        // course.
                        bool enrolled = false;
                        int attempts = 0;
                        int maxAttempts = 3;
                        while (!enrolled && attempts < maxAttempts)
                        {
                            try
                            {
                                //Matricular al curso
                                await _moodle.enrollStudentToCourse("5", Convert.ToString(userId), Convert.ToString(inscription.CATEdicionesId));
                                enrolled = true;
                            }
                            catch (Exception ex)
                            {
                                attempts++;
                                if (attempts < maxAttempts)
                                {
                                    await Task.Delay(2000); //espera antes de reintentar
                                }
                                else
                                {
                                    // This exception leaves the handler before SaveChangesAsync,
                                    // while the Moodle user update above has already been sent.
                                    throw new Exception("La matriculación falló tras el máximo de intentos", ex);
                                }
                            }
                        }
                    }
                    else
                    {
                        //comienza creacion y matriculacion a Moodle
                        await _moodle.CreateMoodleUser(persona);

                        // Waits before searching again so the user just created can be found by
                        // DPI.
                        await Task.Delay(2500);

                        //verificar que el alumno tenga usuario de moodle
                        userId = _toolBox.getIdUser(await _moodle.searchUserByDpi(persona.DPI));

                        // Same three-attempt enrollment as above, but with 2.5 second pauses.
                        if (userId > 0)
                        {
                            bool enrolled = false;
                            int attempts = 0;
                            int maxAttempts = 3;
                            while (!enrolled && attempts < maxAttempts)
                            {
                                try
                                {
                                    //Matricular al curso
                                    await _moodle.enrollStudentToCourse("5", Convert.ToString(userId), Convert.ToString(inscription.CATEdicionesId));
                                    enrolled = true;
                                }
                                catch (Exception ex)
                                {
                                    attempts++;
                                    if (attempts < maxAttempts)
                                    {
                                        await Task.Delay(2500); //espera antes de reintentar
                                    }
                                    else
                                    {
                                        throw new Exception("La matriculación falló tras el máximo de intentos", ex);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Creation was requested but no user came back for the DPI, so nothing
                            // is enrolled and the database changes are not saved.
                            throw new Exception("No se pudo recuperar el usuario de Moodle tras su creación.");
                        }
                    }//termina creacion y matriculacion a Moodle
                }
                else
                {
                    // Rejection only changes state and capacity; no account, movement or Moodle
                    // call is made.
                    inscription.Estado = request.Dto.Estado;

                    // Looks the edition up again by Id; because the Include above already tracks
                    // it, EF Core returns that same instance.
                    var changeCupoActual = await _context.CATEdiciones.Where(x => x.Id == inscription.CATEdiciones.Id).FirstOrDefaultAsync(cancellationToken);

                    if (changeCupoActual != null)
                    {
                        // Lowers the edition's current count by one, for example 20 becomes 19,
                        // and only when the edition row is found.
                        changeCupoActual.CupoActual--;
                    }
                }



                // One save persists the Estado change with either the new account or the lowered
                // CupoActual.
                await _context.SaveChangesAsync(cancellationToken);
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
