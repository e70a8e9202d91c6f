/*
 * Offers only create and delete for MELRATRARenglones. Both are POST actions with a JSON body,
 * sent through Mediator and returned with HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/MELRATRARenglones")]
    public class MELRATRARenglonesController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.MELRATRARenglones.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.MELRATRARenglones.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
