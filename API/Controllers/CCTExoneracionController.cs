/*
 * Forwards nine requests to MediatR, all mapped by HandleResult. Apply, Create, Edit and Delete
 * are POST commands read from JSON bodies, and DetailedExemption, DetailedIndividualList, Details,
 * List and ListTransXCurso are GET queries read from the query string.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CCTExoneracion")]
    public class CCTExoneracionController : BaseApiController
    {
        /// <summary>
        /// Apply is a command of its own, not a variant of Edit, so it goes to a separate handler.
        /// </summary>
        [HttpPost("Apply")]
        public async Task<IActionResult> Apply([FromBody] Application.CCTExoneracion.Apply.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CCTExoneracion.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Uses POST with a body instead of HTTP DELETE, like the other Delete actions.
        /// </summary>
        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CCTExoneracion.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// DetailedExemption has a query type and handler separate from Details, so changing one
        /// leaves the other's reply alone.
        /// </summary>
        [HttpGet("DetailedExemption")]
        public async Task<IActionResult> DetailedExemption([FromQuery] Application.CCTExoneracion.DetailedExemption.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("DetailedIndividualList")]
        public async Task<IActionResult> DetailedIndividualList([FromQuery] Application.CCTExoneracion.DetailedIndividualList.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// A successful lookup that finds nothing returns 404, because HandleResult treats a null
        /// value as not found.
        /// </summary>
        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CCTExoneracion.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CCTExoneracion.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CCTExoneracion.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListTransXCurso")]
        public async Task<IActionResult> ListTransXCurso([FromQuery] Application.CCTExoneracion.ListTransXCurso.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
