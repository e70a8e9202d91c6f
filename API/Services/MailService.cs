/*
 * Sends one HTML email per call. It builds a MIME message from the configured sender, opens a new
 * SMTP connection, signs in only when a password is set, sends the message and disconnects. The
 * settings are read once, when the service is constructed.
 */
using System.Threading.Tasks;
using Application.Interfaces;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Options;
using MimeKit;

namespace API.Services
{
    /// <summary>
    /// Sends an HTML mail through the SMTP server of the settings; it signs in only when a
    /// password is set.
    /// </summary>
    public class MailService : IMailService
    {
        /// <summary>
        /// Filled from the "MailSettings" section that Program.cs binds.
        /// </summary>
        private readonly MailSettings _settings;

        public MailService(IOptions<MailSettings> settings)
        {
            _settings = settings.Value;
        }

        public async Task SendEmailAsync(string toEmail, string subject, string content_message)
        {
            var email = new MimeMessage();
            email.From.Add(new MailboxAddress(_settings.DisplayName, _settings.Mail));
            // MailboxAddress.Parse throws on a malformed address, so a bad recipient fails before
            // any connection is made.
            email.To.Add(MailboxAddress.Parse(toEmail));
            email.Subject = subject;
            email.Body = new BodyBuilder { HtmlBody = content_message }.ToMessageBody();

            using var smtp = new SmtpClient();
            // Auto lets MailKit choose TLS from the port and what the server offers.
            await smtp.ConnectAsync(_settings.Host, _settings.Port, SecureSocketOptions.Auto);
            // An empty password skips sign-in, for servers that accept mail without
            // authentication.
            if (!string.IsNullOrEmpty(_settings.Password))
                await smtp.AuthenticateAsync(_settings.Mail, _settings.Password);
            await smtp.SendAsync(email);
            // Passing true sends QUIT before closing; if sending fails, the using declaration
            // still disposes the client.
            await smtp.DisconnectAsync(true);
        }
    }
}
