/*
 * Signs users in, registers them with ASP.NET Core Identity and returns the signed-in user, and
 * each success ends in CreateUserObject. That helper issues a new token and gathers the main photo
 * URL and the distinct active permissions of the user's roles.
 */
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Application.DTOs;
using Application.Services;
using Domain;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace API.Controllers
{
    /// <summary>
    /// Sign-in: register, login and the current user, each answered with a fresh token.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class AccountController : ControllerBase
    {
        private readonly UserManager<AppUser> _userManager;
        private readonly SignInManager<AppUser> _signInManager;
        private readonly TokenService _tokenService;
        private readonly DataContext _context;

        public AccountController(UserManager<AppUser> userManager, SignInManager<AppUser> signInManager, TokenService tokenService, DataContext context)
        {
            _context = context;
            _userManager = userManager;
            _signInManager = signInManager;
            _tokenService = tokenService;
        }

        [AllowAnonymous]
        [HttpPost("login")]
        public async Task<ActionResult<UserDto>> Login(LoginDto loginDto)
        {
            // Photos are included because CreateUserObject reads them to choose the main image.
            var user = await _userManager.Users.Include(x => x.Fotos)
                .FirstOrDefaultAsync(x => x.Email == loginDto.Email);
            // An unknown email and a wrong password give the same bare 401.
            if (user == null) return Unauthorized();

            // Passing false means a failed password here does not count toward lockout.
            var result = await _signInManager.CheckPasswordSignInAsync(user, loginDto.Password, false);
            if (!result.Succeeded) return Unauthorized();

            return CreateUserObject(user);
        }

        [AllowAnonymous]
        [HttpPost("register")]
        public async Task<ActionResult<UserDto>> Register(RegisterDto registerDto)
        {
            // Without a user name, the email string becomes the user name and must pass the
            // user-name check too.
            var userName = registerDto.UserName ?? registerDto.Email;
            // Email is checked first, so if both are taken only the email error is returned.
            if (await _userManager.Users.AnyAsync(x => x.Email == registerDto.Email))
            {
                ModelState.AddModelError("email", "Email taken");
                return ValidationProblem();
            }
            if (await _userManager.Users.AnyAsync(x => x.UserName == userName))
            {
                ModelState.AddModelError("username", "Username taken");
                return ValidationProblem();
            }

            var user = new AppUser
            {
                DisplayName = registerDto.DisplayName,
                Email = registerDto.Email,
                UserName = userName
            };

            var result = await _userManager.CreateAsync(user, registerDto.Password);
            // Identity may still refuse the user, for example for a password that breaks the
            // configured rules, and its errors become the 400 body.
            if (!result.Succeeded) return BadRequest(result.Errors);

            return CreateUserObject(user);
        }

        [HttpGet]
        public async Task<ActionResult<UserDto>> GetCurrentUser()
        {
            // A missing Name claim or no matching user yields 401.
            var user = await _userManager.Users.Include(x => x.Fotos)
                .FirstOrDefaultAsync(x => x.UserName == User.FindFirstValue(ClaimTypes.Name));
            if (user == null) return Unauthorized();

            return CreateUserObject(user);
        }

        private UserDto CreateUserObject(AppUser user)
        {
            // Image is the URL of the first photo marked IsMain, or null if the photos are null or
            // none is main. Permissions joins the user's roles to active permission rows on RoleId
            // and drops duplicates, so a permission granted by two roles appears once.
            return new UserDto
            {
                Id = user.Id,
                DisplayName = user.DisplayName,
                Image = user.Fotos?.FirstOrDefault(x => x.IsMain)?.Url,
                Token = _tokenService.CreateToken(user),
                UserName = user.UserName,
                Email = user.Email,
                Permissions = _context.UserRoles.Where(x => x.UserId == user.Id)
                    .Join(_context.RPTPermissions.Where(x => x.IsActive), x => x.RoleId, x => x.RoleId, (r, p) => p.Permission)
                    .Distinct().ToList()
            };
        }
    }
}
