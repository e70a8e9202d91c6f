/*
 * Removes one user-role link identified by both the user Id and the role Id. The user and the role
 * themselves stay.
 */
using Application.Core;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Roles
{
    public class DeleteRolUser
    {
        public class Command : IRequest<Response<Unit>>
        {
            public string  UserId { get; set; }
            public string RoleId { get; set; }
        }
        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private DataContext _context;
            public Handler(DataContext context) 
            { _context = context; }
            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // Both conditions are needed: a user can hold several roles, and a role can belong
                // to many users.
                IdentityUserRole<string> rolUser =  await _context.UserRoles.Where(x => x.UserId == request.UserId).Where(x => x.RoleId == request.RoleId).FirstOrDefaultAsync();
                if (rolUser == null) 
                {
                    return Response<Unit>.Fail(new Unit(), "Registro no encontrado");
                }

                _context.UserRoles.Remove(rolUser);

                // The row count is not checked, so reaching this line always gives the success
                // message.
                await _context.SaveChangesAsync();

                return Response<Unit>.Ok(new Unit(), "Registro eliminado correctamente");
            }
        }
    }
}
