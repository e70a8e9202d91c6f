/*
 * Lists the permissions assigned to one role. The handler reads that role's RPTPermsRoles rows
 * together with their RPTPerms catalog entries. It maps each row to a ListPermissionsClassDto and
 * takes the name from the catalog.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.RPTPermissions
{
    public class ListPerms
    {
        public class Command : IRequest<Result<List<ListPermissionsClassDto>>>
        {
            
            public string RoleId { get; set; }
            
            
        }

         public class Handler : IRequestHandler<Command, Result<List<ListPermissionsClassDto>>>
        {
        private readonly DataContext _context;


            public Handler(DataContext context )
            {
                _context = context;
                

            }
            
        public async Task<Result<List<ListPermissionsClassDto>>> Handle(Command request, CancellationToken cancellationToken)
        {
            var response = new List<ListPermissionsClassDto>();

            // Include loads the RPTPerms navigation in the same query, and the mapping below needs
            // it to read Nombre. A RoleId with no rows, or one that matches no role, gives an
            // empty success list.
            var rows = await _context.RPTPermsRoles.Where(x => x.RoleId == request.RoleId).Include(x => x.RPTPerms).ToListAsync();

            foreach (var item in rows)
            {
                // Here id is the Id of the RPTPermsRoles row, not the permission's RPTPermsId.
                response.Add(new ListPermissionsClassDto()
                               {
                                id = item.Id,
                                RolId = item.RoleId,
                                Name = item.RPTPerms.Nombre,
                                is_active = item.Activo
                                });
                
            }
            

            return Result<List<ListPermissionsClassDto>>.Success(response);
        }
        }

    }
}
