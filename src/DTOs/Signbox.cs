/*
 * Two shapes. One is a signing request that bundles an uploaded file with endpoint URLs,
 * environment, credentials, PIN, billing login and placement text. The other is a pre-signing
 * input that pairs an uploaded A63 file with CUI, edition and course name.
 */
using Microsoft.AspNetCore.Http;

namespace Application.DTOs
{
    public class Signbox
    {
        public IFormFile FileIn { get; set; }       
        public string URLAPI { get; set; }
        public string URLReceive { get; set; }
        public string Env { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Pin { get; set; }
        public string BillingUsername { get; set; }
        public string BillingPassword { get; set; }
        public string Position { get; set; }
        public string Reason { get; set; }
        public string Paragraph { get; set; }
        public string Location { get; set; }
        public string Identifier { get; set; }
    }

    public class PreSignBox
    {
        public IFormFile A63 { get; set; }
        public string CUI { get; set; }
        public string Edition { get; set; }
        public string CourseName { get; set; }

    }
}
