/*
 * Finds the user whose Id equals the submitted Token, then overwrites its email, normalized email
 * and password hash and saves. After that it sends a notice built from an HTML template. The save
 * comes before the template read and the send, so a failure in either of those throws after the
 * change is already stored. Unlike ChangePassword, the password is not checked for emptiness
 * before hashing.
 */
using System.IO;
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
    public class ChangeUser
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

                var user = await _context.Users
                    .Where(w => w.Id == request.UserData.Token)
                    .FirstOrDefaultAsync();

                if (user != null)
                {


                    user.Email = request.UserData.Email;
                    // NormalizedEmail is kept in step with Email as an uppercased copy; a null
                    // Email throws here, before anything is saved.
                    user.NormalizedEmail = request.UserData.Email.ToUpper();
                    user.PasswordHash = _userManager.PasswordHasher.HashPassword(user, request.UserData.Password);

                    await _context.SaveChangesAsync();

                   
                    ////ENVIAR EMAIL
                    string body = File.ReadAllText(Path.Combine(_env.ContentRootPath + "/Mailing/resetPasswordSuccess.htm"));
                    string message = string.Empty;
                    // The template path is ContentRootPath concatenated with
                    // /Mailing/resetPasswordSuccess.htm, and every [NAME] placeholder becomes the
                    // display name, or an empty string when that is null.
                    message = body.Replace("[NAME]", user.DisplayName ?? "");

                    // The message goes to the email address that was just saved.
                    await _mailService.SendEmailAsync(user.Email, "Reinicio de password", message);
                    return Response<Unit>.Ok(Unit.Value, "Contraseña reiniciada exitosamente");
                }

                // Reached only when no user matched the Token.
                return Response<Unit>.Fail(Unit.Value, "Ocurrio un error al reiniciar la contraseña");
            }
        }


    }
}
