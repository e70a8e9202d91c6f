/*
 * Forwards eleven requests to MediatR. ApplyPayment, ChangeStatus and Create reply through
 * HandleResponse with the whole envelope, while Edit, ImportData, GetConvenio and the list queries
 * reply through HandleResult with only the value, so clients must read two shapes. Create, Edit
 * and ImportData bind form data, the other two POSTs bind JSON bodies, and the GETs bind the query
 * string.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CAT_Convenios")]
    public class CAT_ConveniosController : BaseApiController
    {
        /// <summary>
        /// A failed payment shows as 400 only when the handler sets the Error flag on its Response.
        /// </summary>
        [HttpPost("ApplyPayment")]
        public async Task<IActionResult> ApplyPayment([FromBody] Application.CAT_Convenios.ApplyPayment.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpPost("ChangeStatus")]
        public async Task<IActionResult> ChangeStatus([FromBody] Application.CAT_Convenios.ChangeStatus.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        /// <summary>
        /// Create answers with the Response envelope, but Edit below answers with the bare value,
        /// although both bind form data.
        /// </summary>
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromForm] Application.CAT_Convenios.Create.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromForm] Application.CAT_Convenios.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("GetConvenio")]
        public async Task<IActionResult> GetConvenio([FromQuery] Application.CAT_Convenios.GetConvenio.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Form binding means clients post form fields, multipart or url-encoded, not JSON.
        /// </summary>
        [HttpPost("ImportData")]
        public async Task<IActionResult> ImportData([FromForm] Application.CAT_Convenios.ImportData.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CAT_Convenios.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListByEntity")]
        public async Task<IActionResult> ListByEntity([FromQuery] Application.CAT_Convenios.ListByEntity.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListEnrollByEntity")]
        public async Task<IActionResult> ListEnrollByEntity([FromQuery] Application.CAT_Convenios.ListEnrollByEntity.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Like the other list queries, a null value from the handler becomes 404, not an empty
        /// 200.
        /// </summary>
        [HttpGet("ListFinanciero")]
        public async Task<IActionResult> ListFinanciero([FromQuery] Application.CAT_Convenios.ListFinanciero.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListLostInvoices")]
        public async Task<IActionResult> ListLostInvoices([FromQuery] Application.CAT_Convenios.ListLostInvoices.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
