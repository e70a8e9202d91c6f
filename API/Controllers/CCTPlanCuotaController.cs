/*
 * Forwards eight requests to MediatR and maps each Result with HandleResult. Create, Edit and
 * Delete are POST commands read from JSON bodies, and Details, List, ListByCourse, DetailDuesList
 * and DetailedByEdition are GET queries read from the query string.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CCTPlanCuota")]
    public class CCTPlanCuotaController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CCTPlanCuota.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Delete goes through POST with a JSON body.
        /// </summary>
        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CCTPlanCuota.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Each detail query has its own type and handler, so DetailDuesList and DetailedByEdition
        /// change independently of Details.
        /// </summary>
        [HttpGet("DetailDuesList")]
        public async Task<IActionResult> DetailDuesList([FromQuery] Application.CCTPlanCuota.DetailDuesList.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("DetailedByEdition")]
        public async Task<IActionResult> DetailedByEdition([FromQuery] Application.CCTPlanCuota.DetailedByEdition.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CCTPlanCuota.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// A failed Edit returns 400 whose body is the Result's Error.
        /// </summary>
        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CCTPlanCuota.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CCTPlanCuota.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// A null value from a successful handler comes back as 404, so an empty lookup here is not
        /// an empty 200.
        /// </summary>
        [HttpGet("ListByCourse")]
        public async Task<IActionResult> ListByCourse([FromQuery] Application.CCTPlanCuota.ListByCourse.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
