/*
 * Deletes an account type by its integer key. Handler looks the row up with FindAsync, marks it
 * removed on the DataContext and saves. The answer is a Result<Unit> that is either a success or a
 * failure message.
 */
using Application.Core;
using MediatR;
using Persistence;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTTiposDeCuentas
{
    public class Delete
    {
        public class Command : IRequest<Result<Unit>>
        {
            public int CodigoTipoCuenta { get; set; }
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
                var cCTTiposDeCuenta = await _context.CCTTiposDeCuenta.FindAsync(request.CodigoTipoCuenta);
                // An unknown key ends the call with a null Result rather than a failure Result, so
                // callers must check for null.
                if (cCTTiposDeCuenta == null) return null;

                _context.Remove(cCTTiposDeCuenta);
                // Removal counts as done only if at least one row was written; a count of 0
                // becomes the failure below.
                var result = await _context.SaveChangesAsync() > 0;
                if (!result) return Result<Unit>.Failure("Fallo al eliminar los datos del tipo de cuenta");
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
