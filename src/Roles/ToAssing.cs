/*
 * Assigns a role to a user after three checks, in order: the user exists, the role exists, and the
 * pair is not already linked. The first failing check decides the message. When the role is named
 * "pinstitucional" and an entity is supplied, an EntityByRole row also records that user's entity.
 */
using Application.Core;
using Application.Interfaces;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Persistence;
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore; 
using System.Linq;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;

namespace Application.Roles
{
    public class ToAssing
    {
        public ToAssing()
        {
        }
        public class Command : IRequest<Application.Core.Response<Unit>>
        {
            public string RoleId { get; set; }
            public string UserId { get; set; }
            /// <summary>
            /// Defaults to empty, so the EntityByRole row is skipped unless a caller supplies a
            /// value.
            /// </summary>
            public string Entidad { get; set; } = string.Empty;
        }
        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private readonly DataContext _context;
            private readonly UserManager<AppUser> _userManager;
            public Handler(DataContext context, UserManager<AppUser> userManager) 
            {
                _context = context;
                _userManager = userManager;
            }
            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                AppUser user = await _context.User.FindAsync(request.UserId);

                if (user == null)
                {
                    return Response<Unit>.Fail(new Unit(), "Usuario no encontrado");
                }

                // Looked up by Id, but the full role is loaded because its Name is checked later.
                IdentityRole role = await _context.Roles.Where(x => x.Id == request.RoleId).FirstOrDefaultAsync();

                if (role == null)
                {
                    return Response<Unit>.Fail(new Unit(), "Rol no encontrado");
                }

                if (await _context.UserRoles.Where(x=>x.UserId== request.UserId).Where(x => x.RoleId == request.RoleId).FirstOrDefaultAsync() != null)
                {
                    return Response<Unit>.Fail(new Unit(), "Este rol ya se encuentra asignado a la misma persona");
                }
                else
                {

                    _context.UserRoles.Add(new IdentityUserRole<string>
                    {
                        RoleId = role.Id,
                        UserId = user.Id
                    });
                    // The link is saved before the entity row, so it stays in place even if the
                    // second save fails.
                    await _context.SaveChangesAsync();

                    // The role is already in memory, so this is an exact, case-sensitive string
                    // comparison.
                    if(!string.IsNullOrEmpty(request.Entidad) && role.Name == "pinstitucional")
                    {
                        await _context.EntityByRole.AddAsync(new EntityByRole()
                        {
                            UserId = request.UserId,
                            MELRATRAEntidad = request.Entidad
                        });
                        await _context.SaveChangesAsync();
                    }
                }

                return Response<Unit>.Ok(new Unit(), "Rol asignado correctamente");
            }
        }
    }
}
