/*
 * Forwards DegreesByUser, bound from the query string under the api/CAT/CATDocumentos route, to
 * MediatR and maps its Result through HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CAT/CATDocumentos")]
    public class CATCATDocumentosController : BaseApiController
    {
        [HttpGet("DegreesByUser")]
        public async Task<IActionResult> DegreesByUser([FromQuery] Application.CAT.CATDocumentos.DegreesByUser.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
