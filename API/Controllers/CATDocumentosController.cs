/*
 * The two actions reply differently. CatchReceipts takes form data and returns the whole Response
 * envelope, while ListDocsXStudent reads the query string and returns only the Result value.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CATDocumentos")]
    public class CATDocumentosController : BaseApiController
    {
        [HttpPost("CatchReceipts")]
        public async Task<IActionResult> CatchReceipts([FromForm] Application.CATDocumentos.CatchReceipts.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpGet("ListDocsXStudent")]
        public async Task<IActionResult> ListDocsXStudent([FromQuery] Application.CATDocumentos.ListDocsXStudent.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
