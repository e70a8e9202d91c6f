/*
 * Forwards ten requests to MediatR. Create and Update reply through HandleResponse with the whole
 * envelope, and the other eight reply through HandleResult with only the value. ListByDateRange is
 * a query sent as a POST with a JSON body, while the remaining queries read the query string.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CCTMovimientos")]
    public class CCTMovimientosController : BaseApiController
    {
        /// <summary>
        /// A failure is 400 only when the handler sets Error on the Response, and otherwise the
        /// envelope comes back as 200.
        /// </summary>
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CCTMovimientos.Create.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpPost("CreateMovementEntity")]
        public async Task<IActionResult> CreateMovementEntity([FromBody] Application.CCTMovimientos.CreateMovementEntity.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Delete is a POST with a JSON body.
        /// </summary>
        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CCTMovimientos.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("DetailCCTMovimiento")]
        public async Task<IActionResult> DetailCCTMovimiento([FromQuery] Application.CCTMovimientos.DetailCCTMovimiento.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CCTMovimientos.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CCTMovimientos.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CCTMovimientos.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// The query is read from the body, so callers must POST the range as JSON, and
        /// query-string parameters are not bound.
        /// </summary>
        [HttpPost("ListByDateRange")]
        public async Task<IActionResult> ListByDateRange([FromBody] Application.CCTMovimientos.ListByDateRange.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListByUser")]
        public async Task<IActionResult> ListByUser([FromQuery] Application.CCTMovimientos.ListByUser.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// This replies with the envelope like Create, whereas Edit above replies with the bare
        /// value through HandleResult.
        /// </summary>
        [HttpPost("Update")]
        public async Task<IActionResult> Update([FromBody] Application.CCTMovimientos.Update.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }
    }
}
