/*
 * Deletes a document type by its integer key. Handler finds the row, marks it removed and saves.
 * The outcome is reported as a Result<Unit>.
 */
using Application.Core;
using MediatR;
using Persistence;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTTiposDeDocumentos
{
    public class Delete
    {
        public class Command : IRequest<Result<Unit>>
        {
            public int CodigoTipoDocumento { get; set; }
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
                var cCTTiposDeDocumento = await _context.CCTTiposDeDocumento.FindAsync(request.CodigoTipoDocumento);
                // A key with no stored row returns a null Result instead of a failure Result, so
                // callers must handle null separately.
                if (cCTTiposDeDocumento == null) return null;

                _context.Remove(cCTTiposDeDocumento);
                // Only a positive count of written rows counts as a successful delete; 0 leads to
                // the failure message.
                var result = await _context.SaveChangesAsync() > 0;
                if (!result) return Result<Unit>.Failure("Fallo al eliminar los datos del tipo de documento");
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
