/*
 * Deletes one movement and reverses its effect on the account balance. The handler loads the
 * account and derives the sign from the transaction type's Operacion. It finds the movement by its
 * four-part key and removes it. It then subtracts sign times Valor from SaldoActual and saves both
 * changes in one call.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTMovimientos
{
    public class Delete
    {
        public Delete()
        { }
        public class Command : IRequest<Result<Unit>>
        {
            public string IdCliente { get; set; }
            public string Cuenta { get; set; }
            public int CodigoTipoTransaccion { get; set; }
            public string NumeroTransaccion { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                var AccountData = await _context.CCTCuenta.Where(x => x.Cuenta == request.Cuenta && x.IdCliente == request.IdCliente).FirstOrDefaultAsync(CancellationToken.None);
                if (AccountData != null)
                {
                    var TransactionData = await _context.CCTTiposDeTransaccion.FirstOrDefaultAsync(x => x.CodigoTipoTransaccion == request.CodigoTipoTransaccion, CancellationToken.None);
                    // A missing transaction type makes Operacion null, which Convert.ToInt32 turns
                    // into 0, so the movement is removed without changing the balance.
                    var operationType = Convert.ToInt32(TransactionData?.Operacion);
                    //traer datos del movimiento
                    var MovementData = await _context.CCTMovimiento.FindAsync(new object[] { request.IdCliente,
                                    request.Cuenta,
                                    request.CodigoTipoTransaccion,
                                    request.NumeroTransaccion }, cancellationToken);
                    // FindAsync takes the key values in the entity's configured key order:
                    // IdCliente, Cuenta, CodigoTipoTransaccion, NumeroTransaccion.
                    if (MovementData == null)
                    {
                        return null;
                    }
                    _context.Remove(MovementData);

                    // Reversal worked through: with Operacion 1 and Valor 40 the balance falls by
                    // 40; with -1 it rises by 40.
                    AccountData.SaldoActual += operationType * MovementData.Valor * (-1);
                    AccountData.FechaUltimoMovimiento = DateTime.Now;

                    // A save that writes no rows is reported as a failure.
                    return await _context.SaveChangesAsync(CancellationToken.None) <= 0 ? Result<Unit>.Failure("Fallo al eliminar los datos del movimiento") : Result<Unit>.Success(Unit.Value);
                }
                // Reached only when no account matches both Cuenta and IdCliente.
                return Result<Unit>.Failure("No se encontro la cuenta asociada al movimiento solicitado.");
            }
        }
    }
}
