/*
 * Forwards password-change and user-change commands from JSON bodies to their MediatR handlers,
 * and HandleResponse returns the whole response envelope, with 400 when its Error flag is set.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/Accounts")]
    public class AccountsController : BaseApiController
    {
        [HttpPost("ChangePassword")]
        public async Task<IActionResult> ChangePassword([FromBody] Application.Accounts.ChangePassword.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpPost("ChangeUser")]
        public async Task<IActionResult> ChangeUser([FromBody] Application.Accounts.ChangeUser.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }
    }
}
