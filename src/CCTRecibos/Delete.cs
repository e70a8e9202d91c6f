/*
 * Deletes a receipt by Id_Recibo. A missing receipt yields null instead of a Result, so callers
 * get no failure message. A save affecting no rows is reported as a Failure; otherwise Success
 * with Unit is returned.
 */
using Domain;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Persistence;
using Application.Core;

namespace Application.CCTRecibos
{
    public class Delete
    {
        public Delete()
        {
        }

        public class Command : IRequest<Result<Unit>>
        {
            public int Id_Recibo { get; set; }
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
                // FindAsync checks entities the context already tracks before querying the
                // database by primary key.
                var cCTRecibo = await _context.CCTRecibo.FindAsync(request.Id_Recibo);

                if (cCTRecibo == null)
                {
                    return null;
                }

                _context.Remove(cCTRecibo);

                var res = await _context.SaveChangesAsync();

                if (res <= 0)
                {
                   return  Result<Unit>.Failure("Fallo al eliminar los datos del tipo de cuenta");
                }

                return Result<Unit>.Success(Unit.Value);
            }
        }

    }
}
