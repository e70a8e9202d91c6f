/*
 * Exposes a Create command read from the JSON body and a List query read from the query string.
 * Each goes to its MediatR handler, and HandleResult maps its Result.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CATCatedraticos")]
    public class CATCatedraticosController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CATCatedraticos.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CATCatedraticos.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
