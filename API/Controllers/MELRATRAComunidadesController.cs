/*
 * Provides create, delete, details, edit and list actions for MELRATRAComunidades, each dispatched
 * through Mediator and answered with HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    /// <summary>
    /// Actions sit under this prefix; for example, Delete becomes POST
    /// api/MELRATRAComunidades/Delete.
    /// </summary>
    [Route("api/MELRATRAComunidades")]
    public class MELRATRAComunidadesController : BaseApiController
    {
        /// <summary>
        /// Create, Delete and Edit read their Command from the JSON body, while Details and List
        /// read from the query string.
        /// </summary>
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.MELRATRAComunidades.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.MELRATRAComunidades.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.MELRATRAComunidades.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.MELRATRAComunidades.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.MELRATRAComunidades.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
