/*
 * Forwards five requests to MediatR: Create, Edit and Delete as POST commands from JSON bodies,
 * and Details and List as GET queries from the query string.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CCTOperacionAutomaticas")]
    public class CCTOperacionAutomaticasController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CCTOperacionAutomaticas.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Deletion is a POST, not HTTP DELETE.
        /// </summary>
        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CCTOperacionAutomaticas.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// HandleResult turns a successful null into 404 and a failure into 400 with the Result's
        /// Error, so callers see 404 for a lookup the handler answers with no value.
        /// </summary>
        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CCTOperacionAutomaticas.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CCTOperacionAutomaticas.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CCTOperacionAutomaticas.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
