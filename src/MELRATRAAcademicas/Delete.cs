/*
 * Deletes one MELRATRAAcademica row by its key: Handler finds it in the DataContext, removes it,
 * saves, and returns a Result.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using MediatR;
using Persistence;
using Domain;

namespace Application.MELRATRAAcademicas
{
    public class Delete
    {
        public class Command: IRequest<Result<Unit>>
        {
            public string IdAcademica{get;set;}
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
                // FindAsync searches by primary key, and checks entities already tracked by this
                // context before querying the database.
                var MELRATRAAcademica = await _context.MELRATRAAcademica.FindAsync(request.IdAcademica);
                if(MELRATRAAcademica == null){
                    // A missing row yields null rather than a Result, so callers must check for
                    // null as well as for failure.
                    return null;
                }
                _context.Remove(MELRATRAAcademica);
                var result = await _context.SaveChangesAsync()>0;
                if(!result){
                    return Result<Unit>.Failure("Fallo al eliminar el Grado Academico");
                }
                return Result<Unit>.Success(Unit.Value);
            }
        }

    }
}
