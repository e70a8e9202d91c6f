/*
 * Serves one report under api/CuentaCorriente/CCTMovimiento. ReportByString is a POST whose Query
 * is read from the JSON body rather than the query string.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CuentaCorriente/CCTMovimiento")]
    public class CuentaCorrienteCCTMovimientoController : BaseApiController
    {
        [HttpPost("ReportByString")]
        public async Task<IActionResult> ReportByString([FromBody] Application.CuentaCorriente.CCTMovimiento.ReportByString.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
