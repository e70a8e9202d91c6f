namespace API.Services
{
    /// <summary>
    /// The SMTP server the mail service sends through, and the sender's address ("MailSettings").
    /// </summary>
    public class MailSettings
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Mail { get; set; }
        public string DisplayName { get; set; }
        public string Password { get; set; }
    }
}
