/*
 * Handles a MediatR command that mails a user their account data. It finds the person whose DPI
 * equals the given CUI, then the linked AppUser. An HTML template is filled with the user's name,
 * user name, email and a fresh password reset token before it is sent.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Interfaces;
using MediatR;
using Microsoft.AspNetCore.Identity;
using System.Web;
using Domain;
using Microsoft.EntityFrameworkCore;
using Persistence;
using Microsoft.AspNetCore.Hosting;
using System.Text.Json;

namespace Application
{
    public class ForgotUser
    {
        public class Command : IRequest<Core.Response<Unit>>
        {
            public string CUI{get;set;}
        }
        public class Handler : IRequestHandler<Command, Core.Response<Unit>>
        {
            private readonly UserManager<AppUser> _userManager;
            private readonly IMailService _mailService;
            private readonly IWebHostEnvironment _env;
            private readonly DataContext _context;
            
            public Handler(UserManager<AppUser> userManager, IMailService mailService, IWebHostEnvironment env,
            DataContext context)
            {
                _userManager = userManager;
                _mailService = mailService;
                _env =env;
                _context =context;
                
            }
            public async Task<Core.Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // SingleOrDefaultAsync gives null when no person has that DPI, which leads to the
                // failure response, and throws if more than one person has it.
                var persona =  await _context.SGPersona.Where(w=>w.DPI == request.CUI).SingleOrDefaultAsync();
                if(persona != null){
                    AppUser user = await _context.User.Where(w=>w.Id == persona.AppUserId).FirstOrDefaultAsync();
                    // The user's data and a password reset token go to the user's own email, not to the caller.
                    string body = System.IO.File.ReadAllText(System.IO.Path.Combine(_env.ContentRootPath + "/Mailing/forgotUser.htm"));
                    // A null DisplayName becomes an empty string, so [NAME] is removed rather than
                    // left in the mail.
                    string message = body.Replace("[NAME]", user.DisplayName ?? "").Replace("[USER]", user.UserName).Replace("[EMAIL]", user.Email)
                        .Replace("[TOKEN]", await _userManager.GeneratePasswordResetTokenAsync(user));
                    await _mailService.SendEmailAsync(user.Email, "Recuperacion de usuario", message);
                    return Core.Response<Unit>.Ok(Unit.Value, "Se enviaron los datos de su usuario a su correo electronico.");
                }else
                    return Core.Response<Unit>.Fail(Unit.Value, "El usuario no existe o no ha creado su perfil.");
            }
            
        }
    }
}
