/*
 * Updates an existing movement and adjusts the owning account. The handler finds the account by
 * IdCliente and Cuenta, reads the sign from the transaction type, and loads the stored movement by
 * its four-part key. It subtracts the stored movement's signed Valor from SaldoActual. It then
 * copies the request's values onto the tracked movement with AutoMapper and saves both changes in
 * one call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;

namespace Application.CCTMovimientos
{
    public class Edit
    {
        public Edit()
        { }
        public class Command : IRequest<Result<Unit>>
        {
            public CCTMovimiento CCTMovimiento { get; set; }
        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x => x.CCTMovimiento).SetValidator(new CCTMovimientoValidator());
            }
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;

            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                //Actualiza la cuenta
                var AccountData = await _context.CCTCuenta.FindAsync(request.CCTMovimiento.IdCliente, request.CCTMovimiento.Cuenta);
                if (AccountData != null)
                {
                    //Resta el valor debido al cambio de estado del movimiento
                    var TransactionData = await _context.CCTTiposDeTransaccion.FindAsync(request.CCTMovimiento.CodigoTipoTransaccion);
                    // Without a matching transaction type, Operacion is null and the sign becomes
                    // 0, which leaves SaldoActual as it was.
                    var Operation = Convert.ToInt32(TransactionData?.Operacion);

                    //Busca el movimiento
                    var MovementData = await _context.CCTMovimiento.FindAsync(request.CCTMovimiento.IdCliente,
                        request.CCTMovimiento.Cuenta,
                        request.CCTMovimiento.CodigoTipoTransaccion,
                        request.CCTMovimiento.NumeroTransaccion);

                    if (MovementData == null)
                    {
                        return null;
                    }
                    // This must run before the mapping below, because mapping overwrites
                    // MovementData.Valor; with Operacion -1 and a stored Valor of 30, SaldoActual
                    // rises by 30.
                    AccountData.SaldoActual += Operation * MovementData.Valor * (-1);
                    AccountData.FechaUltimoMovimiento = DateTime.Now;

                    // Map writes into the instance EF Core is already tracking, so
                    // SaveChangesAsync detects the changed properties without an explicit Update
                    // call.
                    _mapper.Map(request.CCTMovimiento, MovementData);

                    try
                    {
                        return await _context.SaveChangesAsync(CancellationToken.None) <= 0 ? Result<Unit>.Failure("Error al actualizar datos del movimiento") : Result<Unit>.Success(Unit.Value);
                    }
                    catch (Exception E)
                    {
                        // The exception message is appended to the returned text, so database
                        // error details reach the caller.
                        return Result<Unit>.Failure("Ha ocurrido un error al realizar el cambio del movimiento. Por favor consulte con un administrador, lo siguiente: " + E.Message);
                    }

                }
                else
                {
                    return Result<Unit>.Failure("No se ha encontrado una cuenta relacionada al movimiento indicado.");
                }
            }
        }
    }
}
