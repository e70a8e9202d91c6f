using System;
using System.Linq;
using Application.Operaciones;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.ScheduledTasks
{
    /// <summary>
    /// Applies the fee plans of the editions to their students' accounts, for the daily work,
    /// where no user is signed in.
    /// </summary>
    public class CCTPlanCuotasQuerys
    {
        private const string RobotId = "TimedHostedService";
        private readonly DataContext _context;

        public CCTPlanCuotasQuerys(DataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Each plan that falls due on today's date and is not applied yet (ProcesoCargosAplicado
        /// other than "S") charges every student enrolled in its edition: one movement of the
        /// plan's amount and transaction type on the student's account of the edition, whose
        /// balance moves by the type's sign. The plan is then marked applied ("S").
        /// </summary>
        public void ApplyPaymentsCCTPlanCuotas(DateTime today)
        {
            var operaciones = new SetOperacionesWithoutUserAccessor(_context);
            var planes = _context.CCTPlanCuotas.Include(x => x.CATEdiciones)
                .Where(x => x.FechaCobroProgramado.Date == today.Date && x.ProcesoCargosAplicado != "S")
                .ToList();
            foreach (var plan in planes)
            {
                int operacion = new SetOperaciones(_context, null).getOperacion(plan.CodigoTipoTransaccion);
                var cuentas = _context.CCTCuenta
                    .Where(x => x.Cuenta == plan.CATEdiciones.CodigoCuenta)
                    .Where(x => _context.CATInscripciones.Any(i => i.AppUserId == x.IdCliente && i.CATEdicionesId == plan.CATEdicionesId))
                    .ToList();
                foreach (var cuenta in cuentas)
                {
                    cuenta.SaldoActual = operaciones.CalculateCurrentBalance(cuenta.SaldoActual, operacion, plan.Monto);
                    cuenta.FechaUltimoMovimiento = today;
                    operaciones.CreateMovement(cuenta.IdCliente, cuenta.Cuenta, plan.CodigoTipoTransaccion, plan.Monto, Convert.ToString(plan.Id), 0, RobotId);
                }
                plan.ProcesoCargosAplicado = "S";
                _context.SaveChanges();
            }
        }
    }
}
