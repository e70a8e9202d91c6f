/*
 * Emails the person responsible for each agreement request whose agreement ended at least a day
 * ago. The method joins requests to agreements and keeps those with FechaFinal no later than now
 * minus one day. It then fills an HTML template with the owner's name and the agreement code and
 * sends one mail per match.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Application.Interfaces;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using Persistence;

namespace Application.ScheduledTasks
{
    public class NotifiedEnquiryExpired
    {
        private readonly DataContext _context;
        private readonly IWebHostEnvironment _env;
        private readonly IMailService _mailService;
        public NotifiedEnquiryExpired(DataContext context, IWebHostEnvironment env, IMailService mailService)
        {
            _context = context;
            _env = env;
            _mailService = mailService;
        }

        

        public async Task<bool> GetEnquiriesToExpire()
        {
            // A request is paired with each agreement whose CATSolicitudConvenios.Id equals its
            // Id, so a request with two ended agreements gets two mails.
            var expire = await _context.CATSolicitudConvenios.Join(
                _context.CATConvenios,
                a => a.Id,
                b => b.CATSolicitudConvenios.Id,
                (a, b) => new { a, b }
            ).Where(x => x.b.FechaFinal <= DateTime.Now.AddDays(-1))
            .OrderByDescending(x => x.b.FechaFinal)
            .Select(x => new { Owner = x.a.NombreResponsable,
                                Email = x.a.CorreoResponsable,
                                Convenio = x.b.CodigoInstitucional
            })
            .ToListAsync();

            foreach (var item in expire)
            {
                
               
                 // The template is read again from the content root for every mail, and only
                 // [NAME] and [CONVENIO] are replaced in it.
                 var pathToFile = _env.ContentRootPath + "/Mailing/enquiryToExpire.htm";


                string HTMLString = File.ReadAllText(Path.Combine(pathToFile));
                string Mailbody = string.Empty;

                Mailbody = HTMLString.Replace("[NAME]", item.Owner)
                .Replace("[CONVENIO]", item.Convenio);

                await _mailService.SendEmailAsync(item.Email, "Convenio por finalizar", Mailbody);

                
                
            }

            
            // Nothing is marked as notified here, so each later call selects and mails the same
            // matches again.
            return true;

        }
    }
}
