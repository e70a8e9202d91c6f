/*
 * Removes one exemption record found by its key and saves the change. A key with no matching
 * record returns null instead of a Result object, so callers get neither success nor failure in
 * that case.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using MediatR;
using Persistence;

namespace Application.CCTExoneracion
{
    public class Delete
    {
        public Delete()
        {
        }

        public class Command : IRequest<Result<Unit>>
        {
            public int Idcontrol { get; set; }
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
                // FindAsync looks the entity up by primary key and can return an instance the
                // context already tracks without querying the database.
                var cCTExoneracion = await _context.CCTExoneraciones.FindAsync(request.Idcontrol);

                if (cCTExoneracion == null)
                {
                    return null;
                }

                _context.Remove(cCTExoneracion);
                // A count of zero written rows is reported as a failure even though the entity was
                // marked for removal.
                var resultado = await _context.SaveChangesAsync() > 0;
                if (!resultado)
                {
                    return Result<Unit>.Failure("Fallo al eliminar la cuenta de Exoneración");
                }

                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
