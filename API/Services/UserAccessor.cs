using System.Security.Claims;
using Application.Interfaces;
using Microsoft.AspNetCore.Http;

namespace API.Services
{
    /// <summary>
    /// The signed-in user's UserName, read from the token's name claim; null when nobody is signed in.
    /// </summary>
    public class UserAccessor : IUserAccessor
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public UserAccessor(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string GetUsername()
        {
            return _httpContextAccessor.HttpContext?.User?.FindFirstValue(ClaimTypes.Name);
        }
    }
}
