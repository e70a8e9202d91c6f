/*
 * An email and password pair; neither field has validation attributes, unlike RegisterDto.
 */
namespace Application.DTOs
{
    public class LoginDto
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
