/*
 * Deletes a module by Id. A missing module yields null instead of a Result, and a save that
 * affects no rows yields a failure.
 */
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Persistence;
using Application.Core;

namespace Application.CATModulo
{
    public class Delete
    {
        public class Command : IRequest<Result<Unit>>
        {
            public int Id{ get; set; }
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
                var activity = await _context.CATModulos.FindAsync(request.Id); 

                if(activity == null){
                    // Callers must handle a null response in this case.
                    return null; 
                }

                _context.Remove(activity); 

                // At least one affected row counts as success.
                var result = await _context.SaveChangesAsync() > 0; 

                if(!result) return Result<Unit>.Failure("Fallo al eliminar el modulo"); 

                return Result<Unit>.Success(Unit.Value);
            }

        }

    }
}
