/*
 * Deletes the SGPersona whose primary key equals UserID, and returns a Result after saving.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using MediatR;
using Persistence;
using Domain;

namespace Application.SGPersonas
{
    public class Delete
    {
        public class Command: IRequest<Result<Unit>>
        {
            public string UserID{get;set;}
        }
        public class Handler : IRequestHandler<Command,Result<Unit>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // FindAsync matches UserID against SGPersona's primary key and checks entities
                // already tracked by this context first.
                var persona = await _context.SGPersona.FindAsync(request.UserID);
                if(persona == null){
                    // No matching row returns null rather than a Failure, so callers must handle a
                    // null Result.
                    return null;
                }
                _context.Remove(persona);
                // A count of 0 from SaveChangesAsync gives the failure message; database errors
                // surface as exceptions instead.
                var result = await _context.SaveChangesAsync()>0;
                if(!result){
                    return Result<Unit>.Failure("Fallo al eliminar los datos de la persona");
                }
                return Result<Unit>.Success(Unit.Value);
            }
        }

    }
}
