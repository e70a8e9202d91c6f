using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api")]
    public class RootController : BaseApiController
    {
        [AllowAnonymous]
        [HttpPost("ForgotUser")]
        public async Task<IActionResult> ForgotUser([FromBody] Application.ForgotUser.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpGet("GetEntity")]
        public async Task<IActionResult> GetEntity([FromQuery] Application.GetEntity.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
