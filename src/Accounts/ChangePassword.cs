/*
 * Finds the user whose Id equals the submitted Token and, if a password was sent, replaces the
 * stored password hash with one made by UserManager's hasher, then saves the context. MediatR
 * routes a Command to Handler.Handle. The hash is written straight onto the entity through
 * DataContext rather than through UserManager's password methods.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Application.Interfaces;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.Accounts
{
    public class ChangePassword
    {
        public class Command : IRequest<Response<Unit>>
        {
            public UserChangeData UserData { set; get; }
        }


        public class Handler : IRequestHandler<Command, Response<Unit>>
        {

            private readonly UserManager<AppUser> _userManager;
            private readonly IMailService _mailService;
            private readonly IWebHostEnvironment _env;
            private readonly DataContext _context;
            public Handler(UserManager<AppUser> userManager, IMailService mailService, IWebHostEnvironment env, DataContext context)
            {

                _userManager = userManager;
                _mailService = mailService;
                _env = env;
                _context = context;

            }


            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {

                // Token is compared with the user's primary key, not treated as a reset token;
                // FirstOrDefaultAsync yields null when no Id matches.
                var user = await _context.Users
                    .Where(w => w.Id == request.UserData.Token)
                    .FirstOrDefaultAsync();

                if (user != null)
                {

                    // A null or empty password leaves the old hash in place, yet the save still
                    // runs and Ok is returned.
                    if (!string.IsNullOrEmpty(request.UserData.Password))
                    {
                        user.PasswordHash = _userManager.PasswordHasher.HashPassword(user, request.UserData.Password);
                    }

                    await _context.SaveChangesAsync();

                    return Response<Unit>.Ok(Unit.Value, "Se cambio la contraseña de manera exitosa");
                    
                }

                // Reached only when no user has an Id equal to Token.
                return Response<Unit>.Fail(Unit.Value, "No existe el usuario solicitado");
            }
        }


    }
}
