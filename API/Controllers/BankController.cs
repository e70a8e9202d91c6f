/*
 * Binds a load command from form data, sends it through MediatR and maps its Result with
 * HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/Bank")]
    public class BankController : BaseApiController
    {
        [HttpPost("Load")]
        public async Task<IActionResult> Load([FromForm] Application.Bank.Load.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
