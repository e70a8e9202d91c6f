/*
 * Replaces the report permissions of one role with the ids sent in the request. The handler finds
 * the role, then deletes every RPTPermsRoles row it has and saves. It then adds one active row per
 * requested id and saves again. The only failure Result is for an unknown role.
 */
using System.Collections.Generic;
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
    public class Create
    {
        public class Command : IRequest<Result<Unit>>
        {
            public string RolId { get; set; }
            public List<int> Permisos { get; set; }
            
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
            var rol = await _context.Roles.Where(x => x.Id == request.RolId).FirstOrDefaultAsync();
            if (rol == null)
            {
                return Result<Unit>.Failure("Rol no encontrado");
            }
            foreach (var item in await _context.RPTPermsRoles.Where(w => w.RoleId ==rol.Id).ToListAsync())
            
            {
                _context.RemoveRange(item);
                
            }
            // The deletions are committed here, before any new row is added, so the two
            // SaveChanges calls are separate writes.
            await _context.SaveChangesAsync();
            
            // Each id becomes its own row with Activo true, and repeated ids are kept. For
            // example, Permisos [3, 5] yields two rows, and an empty list leaves the role with
            // none.
            foreach (var item in request.Permisos)
            {
                
                await _context.RPTPermsRoles.AddRangeAsync
                    (
                        new RPTPermsRoles()
                         {
                              RoleId = rol.Id,
                              RPTPermsId = item,
                              Activo = true
                         });
                
                
            }
            
            
             await _context.SaveChangesAsync();
             
            
            



            return Result<Unit>.Success(Unit.Value);
        }
        }

    }
}
