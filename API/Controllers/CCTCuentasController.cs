/*
 * Forwards nine requests to MediatR and maps every Result through HandleResult. Create, Edit and
 * Delete are POST commands bound from JSON bodies, and the rest are GET queries read from the
 * query string.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CCTCuentas")]
    public class CCTCuentasController : BaseApiController
    {
        /// <summary>
        /// Query properties are filled from URL parameters of the same name, and a successful null
        /// value becomes 404.
        /// </summary>
        [HttpGet("BalancexUser")]
        public async Task<IActionResult> BalancexUser([FromQuery] Application.CCTCuentas.BalancexUser.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CCTCuentas.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Deletion is a POST with a JSON body, not HTTP DELETE.
        /// </summary>
        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CCTCuentas.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CCTCuentas.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CCTCuentas.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CCTCuentas.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// The URL segment is the literal string in HttpGet, so renaming the method leaves the
        /// route unchanged, and changing the string breaks callers that use it.
        /// </summary>
        [HttpGet("ListAccountsByEntitity")]
        public async Task<IActionResult> ListAccountsByEntitity([FromQuery] Application.CCTCuentas.ListAccountsByEntitity.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListAccountsByUser")]
        public async Task<IActionResult> ListAccountsByUser([FromQuery] Application.CCTCuentas.ListAccountsByUser.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// As with every action here, a failed Result becomes 400 carrying its Error.
        /// </summary>
        [HttpGet("ReportBalance")]
        public async Task<IActionResult> ReportBalance([FromQuery] Application.CCTCuentas.ReportBalance.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
