/*
 * Create, Edit and Delete are POST commands read from JSON bodies, and Details and List are GET
 * queries read from the query string. Every action forwards to MediatR and maps the Result through
 * HandleResult: a failure becomes 400 with its Error, and a success with a null value becomes 404.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CATEdicion")]
    public class CATEdicionController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CATEdicion.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Deletion uses POST with a body, not HTTP DELETE.
        /// </summary>
        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CATEdicion.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CATEdicion.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CATEdicion.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CATEdicion.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
