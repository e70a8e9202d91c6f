/*
 * Replaces a role's report permissions with the list in an UpdateRPTPermissionsDto, the same way
 * Create does with a plain id list. The handler takes the role from the first list entry, deletes
 * all its RPTPermsRoles rows and saves. It then adds one active row per entry and saves again.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.RPTPermissions
{
    public class UpdatePermissions
    {
        public class Command : IRequest<Result<Unit>>
        {
           public UpdateRPTPermissionsDto permissions { get; set; }

            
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
            // The list must hold at least one entry. Only the first entry's RolId is read, so
            // every row added below goes to that role, whatever RolId the other entries carry.
            var rol  = await _context.Roles.Where(x => x.Id == request.permissions.permisos[0].RolId).FirstOrDefaultAsync();
            if (rol == null)
            {
                return Result<Unit>.Failure("Rol no encontrado");
            }

            //Primero se eliminan todos para después agregarlos

            foreach (var item in await _context.RPTPermsRoles.Where(w => w.RoleId ==rol.Id).ToListAsync())
            {
                _context.RemoveRange(item);
                
            }
             await _context.SaveChangesAsync();
            // Each entry's id becomes the RPTPermsId of a new row with Activo true, and repeated
            // entries are not merged.
            foreach (var item in request.permissions.permisos)
            {
                await _context.RPTPermsRoles.AddRangeAsync
                    (
                        new RPTPermsRoles()
                         {
                              RoleId = rol.Id,
                              RPTPermsId = item.id,
                              Activo = true
                         });
                
                
            }
             await _context.SaveChangesAsync();

            return Result<Unit>.Success(Unit.Value);
        }
        }

    }
}
