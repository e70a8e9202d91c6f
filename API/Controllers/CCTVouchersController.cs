/*
 * Offers two voucher actions: Create posts a JSON Command, and Detail reads a Query from the query
 * string. Both are sent through Mediator and answered with HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CCTVouchers")]
    public class CCTVouchersController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CCTVouchers.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("Detail")]
        public async Task<IActionResult> Detail([FromQuery] Application.CCTVouchers.Detail.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
