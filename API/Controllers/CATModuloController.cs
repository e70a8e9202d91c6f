/*
 * Forwards five requests to MediatR: Create, Edit and Delete commands from JSON bodies, and
 * Details and List queries from the query string. The action routes mirror those of
 * CATEdicionController, and all replies go through HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CATModulo")]
    public class CATModuloController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CATModulo.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CATModulo.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// If the handler succeeds without a value, the client gets 404 rather than 200 with an
        /// empty body.
        /// </summary>
        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CATModulo.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CATModulo.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CATModulo.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
