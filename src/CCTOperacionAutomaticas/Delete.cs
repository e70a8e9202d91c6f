/*
 * Deletes one automatic operation, found by its four-part key: client, account, transaction type
 * and start period. The handler finds the row, removes it and saves. It returns success, a failure
 * message when nothing was written, or null when no row matches.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using MediatR;
using Persistence;

namespace Application.CCTOperacionAutomaticas
{
    public class Delete
    {
        public class Command : IRequest<Result<Unit>>
        {
            public string IdCliente { get; set; }
            public string Cuenta { get; set; }
            public int CodigoTipoTransaccion { get; set; }
            public int PeriodoInicial { get; set; }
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
                // FindAsync takes key values in the order the composite key is configured on the
                // entity, so these four arguments must follow that order.
                CCTOperacionAutomatica operacion = await _context.CCTOperacionAutomatica.FindAsync(request.IdCliente,request.Cuenta,request.CodigoTipoTransaccion,request.PeriodoInicial);

                // A missing row produces a null result rather than a failure result, so callers
                // must tell the two apart.
                if (operacion == null) return null;

                _context.Remove(operacion);

                var result = await _context.SaveChangesAsync() > 0;

                if (!result)
                    return Result<Unit>.Failure("Fallo al eliminar los datos de la operación automática");

                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
