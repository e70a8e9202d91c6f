/*
 * Exposes create, delete, details, edit and list operations for CCTTiposDeDocumentos over HTTP.
 * Each action binds its request object, hands it to Mediator.Send, which runs the handler
 * registered for that request type, and returns the reply through HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    /// <summary>
    /// Action routes are appended to this prefix, so Create is reached with POST
    /// api/CCTTiposDeDocumentos/Create.
    /// </summary>
    [Route("api/CCTTiposDeDocumentos")]
    public class CCTTiposDeDocumentosController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CCTTiposDeDocumentos.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Delete and Edit are POST actions that read a JSON body, not HTTP DELETE or PUT.
        /// </summary>
        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CCTTiposDeDocumentos.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// GET actions bind from the query string, matching keys to the Query's property names.
        /// </summary>
        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CCTTiposDeDocumentos.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CCTTiposDeDocumentos.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CCTTiposDeDocumentos.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
