/*
 * Provides create, delete, details, edit and list actions for MELRATRAAcademicas. Each action
 * binds its request, sends it through Mediator to the matching handler and returns HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    /// <summary>
    /// Each action's path is appended here; for example, List becomes GET
    /// api/MELRATRAAcademicas/List.
    /// </summary>
    [Route("api/MELRATRAAcademicas")]
    public class MELRATRAAcademicasController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.MELRATRAAcademicas.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.MELRATRAAcademicas.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Details and List are GETs, so their Query objects are filled from query-string keys.
        /// </summary>
        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.MELRATRAAcademicas.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.MELRATRAAcademicas.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.MELRATRAAcademicas.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
