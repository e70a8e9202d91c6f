/*
 * Abstracts sending an email, given a recipient, a subject and the message content.
 */
using System.Threading.Tasks;

namespace Application.Interfaces
{
    public interface IMailService
    {
        Task SendEmailAsync(string toEmail, string subject, string content_message);
    }
}
