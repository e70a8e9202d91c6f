/*
 * Registers the payment of an agreement (convenio) as an account movement. The handler checks, in
 * order, that a user is logged in and that the account exists. It then requires a convenio for the
 * same client whose CodigoInstitucional equals the account, that is unpaid, and whose Monto equals
 * the movement Valor. It also requires that no movement already uses the same NumeroTransaccion.
 * Only then does it fill the movement's fixed fields, lower the account balance, mark the convenio
 * paid, and save everything in one SaveChangesAsync call.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using Application.Toolbox;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTMovimientos
{
    public class CreateMovementEntity
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CCTMovimiento CCTMovimiento { get; set; }
        }
        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly IUserAccessor _userAccessor;
            private readonly DataContext _context;

            public Handler(IUserAccessor userAccessor, DataContext context)
            {
                _userAccessor = userAccessor;
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                ToolBoxHelper ToolBox = new ToolBoxHelper();
                var user = await _context.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());
                if (user == null) return Result<Unit>.Failure("Debe tener una sesion activa para realizar esta accion");

                //verifica la existencia de la cuenta + convenio
                CCTCuenta cuenta = _context.CCTCuenta.Where(x => x.IdCliente == request.CCTMovimiento.IdCliente && x.Cuenta == request.CCTMovimiento.Cuenta).FirstOrDefault();
                if (cuenta == null)
                    return Result<Unit>.Failure("Cuenta no encontrada");
                //verifica el convenio
                var convenio = await _context.CATConvenios.Where(x => x.MELRATRAEntidadIdEntidad == request.CCTMovimiento.IdCliente && x.CodigoInstitucional == request.CCTMovimiento.Cuenta).FirstOrDefaultAsync();
                if (convenio == null)
                    return Result<Unit>.Failure("Convenio no encontrado");
                else
                {
                    if (convenio.Pagado)
                        return Result<Unit>.Failure("El convenio ya se encuentra pagado");
                    // decimal.Compare checks exact value equality, so a Monto of 250.00 matches a
                    // Valor of 250 but not 249.99.
                    if (decimal.Compare(convenio.Monto, request.CCTMovimiento.Valor) != 0)
                        return Result<Unit>.Failure("El valor no coincide con el total del convenio");
                }

                // The duplicate check looks at NumeroTransaccion alone across all movements,
                // regardless of client or account.
                var datafound = await _context.CCTMovimiento.Where(x => x.NumeroTransaccion == request.CCTMovimiento.NumeroTransaccion).FirstOrDefaultAsync();
                if (datafound != null)
                    return Result<Unit>.Failure("Ya existe un registro para el numero de boleta");

                request.CCTMovimiento.Fecha = ToolBox.todayDate();
                request.CCTMovimiento.UsuarioRegistro = user.Id;
                request.CCTMovimiento.FechaRegistro = ToolBox.todayDate();
                request.CCTMovimiento.EstatusMovimiento = "AC";
                request.CCTMovimiento.UsuarioAnulo = null;
                // The type is fixed here, so any transaction type sent in the request is
                // overwritten.
                request.CCTMovimiento.CodigoTipoTransaccion = 10; //PAGO
                request.CCTMovimiento.FechaAnulado = null;
                request.CCTMovimiento.Pagado = true;

                // The balance is reduced by Valor directly; the transaction type's Operacion is
                // not consulted as it is in Create.
                cuenta.SaldoActual -= request.CCTMovimiento.Valor;
                cuenta.FechaUltimoMovimiento = ToolBox.todayDate();
                _context.CCTMovimiento.Add(request.CCTMovimiento);

                convenio.Pagado = true;
                // The convenio keeps the transaction number as its accounting document, which
                // links it to this movement.
                convenio.DocumentoContable = request.CCTMovimiento.NumeroTransaccion;

                await _context.SaveChangesAsync();
                // Success is returned whatever row count the save reports; exceptions from the
                // save are not caught here.
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
