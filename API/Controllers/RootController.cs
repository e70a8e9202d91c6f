/*
 * Maps general-purpose requests whose types live directly in the Application namespace. These
 * include creating, updating and listing records, enquiries, quotations (Coti) and stored files.
 * Writes are POSTs answered with HandleResponse, and reads are GETs answered with HandleResult.
 * Program.cs adds a filter that requires an authenticated user, and ForgotUser overrides it.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    /// <summary>
    /// With only "api" as the prefix, these actions sit directly under it; for example, POST
    /// api/Create and GET api/ListPaginate.
    /// </summary>
    [Route("api")]
    public class RootController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.Create.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        /// <summary>
        /// AllowAnonymous lets ForgotUser run without a token, overriding the authenticated-user
        /// filter added in Program.cs.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("ForgotUser")]
        public async Task<IActionResult> ForgotUser([FromBody] Application.ForgotUser.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        /// <summary>
        /// The GET actions below bind their Query objects from the query string.
        /// </summary>
        [HttpGet("GetByEnquiry")]
        public async Task<IActionResult> GetByEnquiry([FromQuery] Application.GetByEnquiry.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("GetCoti")]
        public async Task<IActionResult> GetCoti([FromQuery] Application.GetCoti.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("GetEnquiry")]
        public async Task<IActionResult> GetEnquiry([FromQuery] Application.GetEnquiry.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("GetEntity")]
        public async Task<IActionResult> GetEntity([FromQuery] Application.GetEntity.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("GetList")]
        public async Task<IActionResult> GetList([FromQuery] Application.GetList.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListAll")]
        public async Task<IActionResult> ListAll([FromQuery] Application.ListAll.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListByEntity")]
        public async Task<IActionResult> ListByEntity([FromQuery] Application.ListByEntity.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListCoti")]
        public async Task<IActionResult> ListCoti([FromQuery] Application.ListCoti.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListEnquiries")]
        public async Task<IActionResult> ListEnquiries([FromQuery] Application.ListEnquiries.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListPaginate")]
        public async Task<IActionResult> ListPaginate([FromQuery] Application.ListPaginate.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("SaveCoti")]
        public async Task<IActionResult> SaveCoti([FromBody] Application.SaveCoti.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        /// <summary>
        /// SaveStorage binds from form data, so its Command can carry an uploaded file, unlike the
        /// JSON-body writes around it.
        /// </summary>
        [HttpPost("SaveStorage")]
        public async Task<IActionResult> SaveStorage([FromForm] Application.SaveStorage.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpPost("Update")]
        public async Task<IActionResult> Update([FromBody] Application.Update.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpPost("UpdateCoti")]
        public async Task<IActionResult> UpdateCoti([FromBody] Application.UpdateCoti.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }
    }
}
