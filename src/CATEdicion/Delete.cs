/*
 * Deletes a course edition by Id, and returns a failure when the save reports no affected rows.
 */
using Application.Core;
using MediatR;
using Persistence;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CATEdicion
{
    public class Delete
    {
        public class Command: IRequest<Result<Unit>>
        {
            public int Id { get; set;}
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
                var activity = await _context.CATEdiciones.FindAsync(request.Id); 

                if(activity == null){
                    // When no edition has this Id, the handler returns null rather than a Result,
                    // so callers get no Result object to inspect.
                    return null; 
                }

                _context.Remove(activity); 

                // Success means the save affected at least one row.
                var result = await _context.SaveChangesAsync() > 0; 

                if(!result) return Result<Unit>.Failure("Fallo al eliminar el modulo"); 

                return Result<Unit>.Success(Unit.Value);
            }

        }
    }
}
