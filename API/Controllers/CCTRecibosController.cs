/*
 * Forwards seven requests to MediatR and maps every Result through HandleResult. Create, Edit and
 * Delete read JSON bodies, and Details, DetailsQR, List and ListReceiptsXUsers read the query
 * string.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CCTRecibos")]
    public class CCTRecibosController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CCTRecibos.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Deletion is a POST with a JSON body rather than HTTP DELETE.
        /// </summary>
        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CCTRecibos.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CCTRecibos.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// DetailsQR has its own query type and handler apart from Details, and its value is
        /// returned as a 200 object result, not as an image or file result.
        /// </summary>
        [HttpGet("DetailsQR")]
        public async Task<IActionResult> DetailsQR([FromQuery] Application.CCTRecibos.DetailsQR.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CCTRecibos.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CCTRecibos.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// As everywhere in this controller, a successful null value becomes 404 and a failure
        /// becomes 400.
        /// </summary>
        [HttpGet("ListReceiptsXUsers")]
        public async Task<IActionResult> ListReceiptsXUsers([FromQuery] Application.CCTRecibos.ListReceiptsXUsers.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
