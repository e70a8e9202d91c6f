/*
 * Counts the signed-in user's unseen notifications as a MediatR query. The handler finds the user
 * by the accessor's username and loads their roles. For each role it looks for active
 * "Notificaciones" permissions, and only when one exists does it load the unseen notifications
 * addressed to the user. It returns the size of that list, or 0 when the user is missing or no
 * role grants the permission.
 */
using Application.Core;
using Application.Interfaces;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Notifications
{
    public class Count
    {
        public class Query : IRequest<Result<CountNotifications>>
        {
            
        }
        public class Handler : IRequestHandler<Query, Result<CountNotifications>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;

            public Handler(IUserAccessor userAccessor, DataContext context)
            {
                _userAccessor = userAccessor;
                _context = context;
            }

            public async Task<Result<CountNotifications>> Handle(Query request, CancellationToken cancellationToken)
            {
                // No user for the accessor's username gives total 0 without querying roles or
                // notifications.
                var user = _context.Users.FirstOrDefault(x => x.UserName == _userAccessor.GetUsername());

                var countNotifications = new List<UVNotificaciones>();

                if (user == null) {
                    var dataResult = new CountNotifications
                    {
                        total = 0
                    };
                    return Result<CountNotifications>.Success(dataResult);
                }

                var rolesPerson = await _context.Set<IdentityUserRole<string>>()
                                       .Where(ur => ur.UserId == user.Id)
                                       .Join(_context.Roles,
                                             ur => ur.RoleId,
                                             r => r.Id,
                                             (ur, r) => r)
                                       .ToListAsync();


                // The list stays empty, and the total 0, unless some role of the user has an
                // active "Notificaciones" permission.
                foreach (var item in rolesPerson)
                {
                    var permissions = await _context.RPTPermissions
                        .Where(x => x.RoleId == item.Id)
                        .Where(x => x.IsActive == true)
                        .Where(x => x.Permission == "Notificaciones")
                        .ToListAsync();

                    foreach (var perm in permissions)
                    {
                        // Every pass runs the same query and replaces the list, so matches are not
                        // summed: 3 unseen notifications with two matching permissions still give
                        // total 3.
                        countNotifications = await _context.UVNotificaciones
                         .Where(x => x.Visto == false)
                         .Where(x => x.Notificar_a_AppUserid == user.Id)
                         .ToListAsync();
                    }



                }

                var countTotal = new CountNotifications
                {
                    total = countNotifications.Count()
                };
                return Result<CountNotifications>.Success(countTotal);
            }
        }
    }
}
