/*
 * Forwards the List query, bound from the query string, to MediatR and returns its Result through
 * HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CATDelegaciones")]
    public class CATDelegacionesController : BaseApiController
    {
        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CATDelegaciones.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
