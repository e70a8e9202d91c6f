/*
 * Deletes one CCTTiposTransXTipoCta row named by its two-part key. Handler loads the row, removes
 * it through the DataContext and saves. A save that writes zero rows becomes a Failure Result.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using MediatR;
using Persistence;

namespace Application.CCTTiposTransXTipoCtas
{
    public class Delete
    {
        public class Command : IRequest<Result<Unit>>
        {
            public int CodigoTipoCuenta { get; set; }
            public int CodigoTipoTransaccion { get; set; }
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
                // FindAsync matches these values by position against the entity's composite key,
                // so they must stay in the order account type, then transaction type.
                var CCTTiposTransXTipoCta = await _context.CCTTiposTransXTipoCta.FindAsync(request.CodigoTipoCuenta, request.CodigoTipoTransaccion);

                // A missing row returns a null Result rather than a Failure, so callers must treat
                // null as not found.
                if (CCTTiposTransXTipoCta == null) return null;

                _context.Remove(CCTTiposTransXTipoCta);

                var result = await _context.SaveChangesAsync() > 0;

                return !result ? Result<Unit>.Failure("Fallo al eliminar los datos del tipo de cuenta por tipo de transacción") : Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
