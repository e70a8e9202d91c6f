/*
 * Forwards Create, Edit and Delete commands from JSON bodies, and Details and List queries from
 * the query string, to MediatR, mapping each Result with HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CCTTiposDeCuentas")]
    public class CCTTiposDeCuentasController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CCTTiposDeCuentas.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Uses POST with a body rather than HTTP DELETE.
        /// </summary>
        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CCTTiposDeCuentas.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// A successful Result with a null value gives 404, and a failed one gives 400 with its
        /// Error.
        /// </summary>
        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CCTTiposDeCuentas.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CCTTiposDeCuentas.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Query properties bind from URL parameters of the same name.
        /// </summary>
        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CCTTiposDeCuentas.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
