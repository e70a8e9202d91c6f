/*
 * Returns every row of the RPTPermissions table as a ListPermissionsClassDto, with no filter and
 * no failure path. The handler loads the whole table, then copies each row's Id, RoleId,
 * Permission and IsActive into the DTO fields.
 */
using System.Collections.Generic;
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
    public class ListAllPerms
    {
        /// <summary>
        /// Carries no data, since the handler never reads it, so each request lists the full table.
        /// </summary>
        public class Command : IRequest<Result<List<ListPermissionsClassDto>>>
        {
            
            
            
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

            // This reads RPTPermissions, which is a different set from the RPTPerms catalog and
            // the RPTPermsRoles assignments that the other handlers here change.
            var rows = await _context.RPTPermissions.ToListAsync();

            foreach (var item in rows)
            {
                response.Add(new ListPermissionsClassDto()
                               {
                                id = item.Id,
                                RolId = item.RoleId,
                                Name = item.Permission,
                                is_active = item.IsActive
                                });
                
            }
            

            return Result<List<ListPermissionsClassDto>>.Success(response);
        }
        }

    }
}
