/*
 * Approves or rejects a pending fee exoneration as a MediatR command, and on approval credits a
 * percentage of the student's account balance. Handle checks the session user and the requested
 * state, then loads the exoneration with its edition and course and refuses one already decided.
 * It then stamps the approval fields, lowers the matching CCTCuenta balance and records a movement
 * through SetOperaciones, which is built on the handler's own DataContext.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Application.Interfaces;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTExoneracion
{
    public class Apply
    {
        public  Apply() { }

        public class Command : IRequest<Result<Unit>>
        {
            public CCTExoneracionesDto CCTExoneraciones { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _userAccessor = userAccessor;
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                AppUser user =  await _context.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());
                if (user == null) {
                    return Result<Unit>.Failure("Para realizar esta accion debe de tener usa sesion activa");
                }
                // State 0 counts as pending, so the request must move the exoneration to another
                // state; this is checked before any exoneration is loaded.
                if (request.CCTExoneraciones.Estado == 0) {
                    return Result<Unit>.Failure("No se le puede asignar un estado pendiente a una exoneracion");
                }
                Operaciones.SetOperaciones operacion = new Operaciones.SetOperaciones(_context,_userAccessor);

                CCTExoneraciones CCTExoneraciones = await _context.CCTExoneraciones.Include(x => x.CATEdiciones.CATCursos).FirstOrDefaultAsync(x => x.Idcontrol == request.CCTExoneraciones.Idcontrol);

                // This query runs before Estado is changed below, so any match means this
                // Idcontrol was already decided.
                CCTExoneraciones exoneracionEncontrada = await _context.CCTExoneraciones
                    .Where(x => x.Idcontrol == request.CCTExoneraciones.Idcontrol)
                    .Where(x => x.Estado != 0)
                    .FirstOrDefaultAsync();

                if (CCTExoneraciones == null)
                    return null;

                if (exoneracionEncontrada != null)
                {
                    return Result<Unit>.Failure("La exoneracion ya fue aplicada para este usuario");
                }

                CCTExoneraciones.Estado = request.CCTExoneraciones.Estado;
                CCTExoneraciones.aprobado_por = user.Id;
                CCTExoneraciones.fecha_de_aprobacion = DateTime.Now;

                //Afecta la cuenta
                var cuenta = await _context.CCTCuenta.Where(w => w.IdCliente == CCTExoneraciones.UserAlumnoId && w.Cuenta == CCTExoneraciones.CATEdiciones.CodigoCuenta).SingleOrDefaultAsync();
                // The account is matched by the student id and the edition's CodigoCuenta;
                // SingleOrDefaultAsync throws if several rows match, and finding none fails here.
                if (cuenta == null) return Result<Unit>.Failure("Cuenta no encontrada");
                // The credit is the requested percentage of the current balance, computed in
                // double: 25 percent of 800 gives 200, leaving 600.
                var abonoExoneracion = ((double)CCTExoneraciones.porcentaje_de_solicitud / 100) * (double)cuenta.SaldoActual;
                decimal nuevoSaldoDelAbono = cuenta.SaldoActual - (decimal)abonoExoneracion;
                cuenta.SaldoActual = nuevoSaldoDelAbono;
                // Records the credit as movement type 2, referenced by course code and exoneration
                // id, such as CUR1-EX15; the handler never calls SaveChangesAsync, so persisting
                // the edits above depends on this shared context.
                var result = operacion.CreateMovement(cuenta.IdCliente, cuenta.Cuenta, 2, (decimal)abonoExoneracion, $"{CCTExoneraciones.CATEdiciones.CATCursos.CodigoCurso}-EX{CCTExoneraciones.Idcontrol}",0,0);


                if (!result)
                    return Result<Unit>.Failure("Error al aplicar la exoneración de pago a la cuenta del usuario");

                return Result<Unit>.Success(Unit.Value);
            }

        }

    }
}
