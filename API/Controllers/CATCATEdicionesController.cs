/*
 * Maps GET api/CAT/CATEdiciones/ListXcourse onto its MediatR query. A successful Result returns
 * its value as 200, and a failed one returns 400.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CAT/CATEdiciones")]
    public class CATCATEdicionesController : BaseApiController
    {
        [HttpGet("ListXcourse")]
        public async Task<IActionResult> ListXcourse([FromQuery] Application.CAT.CATEdiciones.ListXcourse.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
