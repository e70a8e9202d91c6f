/*
 * Accepts form-data imports under api/ImportData. CreateUser answers through HandleResponse, while
 * CreateAccountAndMovement answers through HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/ImportData")]
    public class ImportDataController : BaseApiController
    {
        /// <summary>
        /// Form binding lets these Commands carry uploaded files as well as plain fields.
        /// </summary>
        [HttpPost("CreateUser")]
        public async Task<IActionResult> CreateUser([FromForm] Application.ImportData.CreateUser.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpPost("CreateAccountAndMovement")]
        public async Task<IActionResult> CreateAccountAndMovement([FromForm] Application.ImportData.CreateAccountAndMovement.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
