/*
 * A user view with id, names, email, image, a token and permission names, plus UserChangeData,
 * which pairs a token with an email and a password.
 */
using System.Collections.Generic;

namespace Application.DTOs
{
    public class UserDto
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Token { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Image { get; set; }

        public List<string> Permissions { get; set; }
    }

    public class UserChangeData
    {
        public string Token { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
