/*
 * Sends the ListMyCourses query, read from the query string, through MediatR. HandleResult gives
 * 404 for a null value and 400 on failure.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CAT/CATCursos")]
    public class CATCATCursosController : BaseApiController
    {
        [HttpGet("ListMyCourses")]
        public async Task<IActionResult> ListMyCourses([FromQuery] Application.CAT.CATCursos.ListMyCourses.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
