/*
 * The subject, recipient and body of one message, all plain strings.
 */
namespace Application.DTOs
{
    public class MailBox
    {
        public string Subject { get; set; }
        public string To { get; set; }
        public string Message { get; set; }
    }
}
