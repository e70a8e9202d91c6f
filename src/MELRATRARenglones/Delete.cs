/*
 * Removes one MELRATRARenglon row by its string key through a MediatR command: the handler finds
 * the row, deletes it and reports success or failure from the saved row count.
 */
using Application.Core;
using MediatR;
using Persistence;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Application.MELRATRARenglones
{
    public class Delete
    {
        public class Command : IRequest<Result<Unit>>
        {
            public string IdRenglon { get; set; }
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
                var renglon = await _context.MELRATRARenglon.FindAsync(request.IdRenglon);

                // When no row has that key, the handler returns null instead of a Result object,
                // and nothing is removed.
                if (renglon == null) return null;

                _context.Remove(renglon);

                // If zero rows are written, the handler returns the Failure message.
                var result = await _context.SaveChangesAsync() > 0;

                if (!result)
                {
                    return Result<Unit>.Failure("Fallo al eliminar el renglon");
                }

                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
