/*
 * Deletes a transaction type by its integer key. Handler looks the row up, marks it removed and
 * saves. The outcome is reported as a Result<Unit>.
 */
using Application.Core;
using MediatR;
using Persistence;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTTiposDeTransacciones
{
    public class Delete
    {
        public class Command : IRequest<Result<Unit>>
        {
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
                var cCTTiposDeTransaccion = await _context.CCTTiposDeTransaccion.FindAsync(request.CodigoTipoTransaccion);
                // An unknown key returns a null Result rather than a failure Result, so callers
                // must test for null before reading it.
                if (cCTTiposDeTransaccion == null) return null;

                _context.Remove(cCTTiposDeTransaccion);
                // The delete counts as done only when at least one row was written; 0 produces the
                // failure message.
                var result = await _context.SaveChangesAsync() > 0;
                if (!result) return Result<Unit>.Failure("Fallo al eliminar los datos del tipo de transacción");
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
