/*
 * Registration input. The Required and EmailAddress attributes mark the fields that
 * data-annotation validation checks, while UserName and Image are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Application.DTOs
{
    public class RegisterDto
    {
        [Required]
        public string DisplayName { get; set; }
        [Required]
        [EmailAddress]
        public string Email { get; set; }
        [Required]
        public string Password { get; set; }
        public string UserName { get; set; }

        public string Image { get; set; }
    }
}
