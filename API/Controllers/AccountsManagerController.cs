/*
 * Forwards a password-reset command from the JSON body to MediatR, and AllowAnonymous lets callers
 * without a signed-in identity reach it.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/AccountsManager")]
    public class AccountsManagerController : BaseApiController
    {
        [AllowAnonymous]
        [HttpPost("ResetPassword")]
        public async Task<IActionResult> ResetPassword([FromBody] Application.AccountsManager.ResetPassword.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }
    }
}
