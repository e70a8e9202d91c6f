/*
 * Maps CCTTiposDeTransacciones requests onto MediatR. The create, delete, details, edit and list
 * actions, plus IncrementOperations, each bind a Command or Query, send it to its handler and pass
 * the reply to HandleResult. Program.cs adds a filter that requires an authenticated user on
 * controller actions.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CCTTiposDeTransacciones")]
    public class CCTTiposDeTransaccionesController : BaseApiController
    {
        /// <summary>
        /// Create, Delete and Edit read their Command from the JSON body of a POST.
        /// </summary>
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CCTTiposDeTransacciones.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CCTTiposDeTransacciones.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CCTTiposDeTransacciones.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CCTTiposDeTransacciones.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// IncrementOperations is routed as a GET, so its Query is filled from the query string,
        /// the same way as Details and List. What it reads or changes is decided by its handler.
        /// </summary>
        [HttpGet("IncrementOperations")]
        public async Task<IActionResult> IncrementOperations([FromQuery] Application.CCTTiposDeTransacciones.IncrementOperations.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CCTTiposDeTransacciones.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
