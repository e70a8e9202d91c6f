/*
 * Forwards an Approve command from the JSON body to MediatR and maps its Result with HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CATExoneraciones")]
    public class CATExoneracionesController : BaseApiController
    {
        [HttpPost("Approve")]
        public async Task<IActionResult> Approve([FromBody] Application.CATExoneraciones.Approve.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
