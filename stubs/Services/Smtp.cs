// Stands in for the SMTP server that the API's mail service (API/Services/MailService.cs) sends
// through. netDumbster receives and keeps each message, on the loopback port of the setting
// "Smtp:Port" (2525 when unset); GET /smtp/messages lists them with their HTML body.
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using MimeKit;
using netDumbster.smtp;

namespace StandIns
{
    public static class Smtp
    {
        public static void Map(WebApplication app)
        {
            var server = Configuration.Configure()
                .WithAddress(IPAddress.Loopback)
                .WithPort(app.Configuration.GetValue("Smtp:Port", 2525))
                .Build();
            app.Lifetime.ApplicationStopping.Register(server.Stop);

            app.MapGet("/smtp/messages", () => server.ReceivedEmail.Select(m =>
            {
                var message = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(m.Data)));
                return new
                {
                    from = m.FromAddress.Address,
                    to = m.ToAddresses.Select(a => a.Address),
                    subject = message.Subject,
                    html = message.HtmlBody
                };
            }));
        }
    }
}
