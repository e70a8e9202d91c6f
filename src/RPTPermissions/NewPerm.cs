/*
 * Adds a new name to the RPTPerms catalog unless an existing entry already matches it, ignoring
 * case. The handler looks for a match and returns a failure Result if it finds one. Otherwise it
 * adds the entry and saves it.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.RPTPermissions
{
    public class NewPerm
    {
        public class Command : IRequest<Result<Unit>>
        {
            public string Permiso { get; set; }
            
            
        }

         public class Handler : IRequestHandler<Command, Result<Unit>>
        {
        private readonly DataContext _context;


            public Handler(DataContext context )
            {
                _context = context;
                

            }
            
        public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
        {
           // Both sides are lowered before the comparison, so a request for "Reportes" finds an
           // existing "reportes" and is refused.
           var findPerm =  await _context.RPTPerms.Where(x=>x.Nombre.ToLower() == request.Permiso.ToLower()).FirstOrDefaultAsync();

            if (findPerm != null )
            {
                return Result<Unit>.Failure("Ya se encuentra un registro para ese permiso");
            }
            
            
            
            _context.RPTPerms.Add(
                new RPTPerms()
                {
                    Nombre= request.Permiso
                    
                }
                );


            // Nothing is stored until this save, and the existence check and the insert run as
            // separate database calls.
            await _context.SaveChangesAsync();


            return Result<Unit>.Success(Unit.Value);
        }
        }

    }
}
