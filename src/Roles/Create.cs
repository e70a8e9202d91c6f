/*
 * Creates an Identity role from a name if no role with exactly that name exists. The new role's Id
 * is returned in the response. Creation goes through RoleStore, and the Id is read back with a
 * second query by name.
 */
using Application.Core;
using Application.Interfaces;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Persistence;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

namespace Application.Roles
{
    public class Create
    {
        public class Command : IRequest<Response<Unit>>
        {
            public string RolName { get; set; }
        }


        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private readonly DataContext _context;
            
            private readonly IUserAccessor _userAccessor;

            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _userAccessor = userAccessor;
                _context = context;
            }
            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {

                // The store writes through the same DataContext, so the lookup after it sees the
                // new role.
                RoleStore<IdentityRole> store = new RoleStore<IdentityRole>(_context);

                // The duplicate check compares Name, not NormalizedName. Names that differ only by
                // case are therefore not caught here.
                if (!(_context.Roles.Any(r => r.Name == request.RolName)))
                {
                     // NormalizedName is set by hand because RoleStore does not derive it the way
                     // RoleManager would.
                     await store.CreateAsync(new IdentityRole(request.RolName) { NormalizedName = request.RolName.ToUpperInvariant() });
                }
                else 
                {
                    return Response<Unit>.Fail(new Unit(), "El rol que esta agregando ya existe");
                }
                IdentityRole role =  await _context.Roles.Where(x => x.Name == request.RolName).FirstOrDefaultAsync();
                
                return Response<Unit>.Ok(new Unit(), role.Id);
            }
        }
    }
}
