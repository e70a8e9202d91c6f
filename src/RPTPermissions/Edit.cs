/*
 * Renames one entry of the RPTPerms catalog. The handler loads the entry by Id, sets Nombre to the
 * requested text and saves, returning a failure Result if no entry has that Id.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.RPTPermissions
{
    public class Edit
    {
        public class Command : IRequest<Result<Unit>>
        {
            public int Id { get; set; }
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
         var permiso = await _context.RPTPerms.Where(x=>x.Id==request.Id).FirstOrDefaultAsync();

            if (permiso == null )
            {
                return Result<Unit>.Failure("Permiso no encontrado");
            }

            // The Id stays the same, so RPTPermsRoles rows that point to it through RPTPermsId
            // show the new name when ListPerms reads them.
            permiso.Nombre = request.Permiso;
            
            

            await _context.SaveChangesAsync();


            return Result<Unit>.Success(Unit.Value);
        }
        }

    }
}
