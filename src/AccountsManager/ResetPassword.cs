/*
 * Resets a password through ASP.NET Core Identity. It looks the user up by email and passes the
 * supplied reset token and new password to ResetPasswordAsync. On success it emails a confirmation
 * built from an HTML template. An unknown email and a rejected reset return the same Fail message,
 * so the caller cannot tell which one happened.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;


namespace Application.AccountsManager
{
    public class ResetPassword
    {
        public class Command : IRequest<Response<Unit>>
        {
            public string Email { set; get; }
            public string Token { set; get; }
            public string Password { set; get; }
        }


        public class Handler : IRequestHandler<Command, Response<Unit>>
        {

            private readonly UserManager<AppUser> _userManager;
            private readonly IMailService _mailService;
            private readonly IWebHostEnvironment _env;
            public Handler(UserManager<AppUser> userManager, IMailService mailService, IWebHostEnvironment env)
            {

                _userManager = userManager;
                _mailService = mailService;
                _env = env;

            }


            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {


                var user = await _userManager.FindByEmailAsync(request.Email);
                if (user != null)
                {
                    // Identity checks the token and applies the configured password validators;
                    // the errors listed in result are not passed back to the caller.
                    var result = await _userManager.ResetPasswordAsync(user, request.Token, request.Password);

                    if (result.Succeeded)
                    {
                        ////ENVIAR EMAIL
                        string body = File.ReadAllText(Path.Combine(_env.ContentRootPath + "/Mailing/resetPasswordSuccess.htm"));
                        string message = string.Empty;
                        // Every [NAME] in the template is replaced with the display name, or with
                        // an empty string when that is null.
                        message = body.Replace("[NAME]", user.DisplayName ?? "");

                        await _mailService.SendEmailAsync(user.Email, "Reinicio de password", message);
                        return Response<Unit>.Ok(Unit.Value, "Contraseña reiniciada exitosamente");
                    }
                }

                // Shared failure path for a missing user and an unsuccessful reset.
                return Response<Unit>.Fail(Unit.Value, "Ocurrio un error al reiniciar la contraseña");
            }
        }


    }
}
