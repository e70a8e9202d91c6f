/*
 * Groups two enrolment actions under api/CuentaCorriente/Inscriptions. Both take a JSON body and
 * go through Mediator, but InscriptionReport answers with HandleResult and UnEnrollment with
 * HandleResponse.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CuentaCorriente/Inscriptions")]
    public class CuentaCorrienteInscriptionsController : BaseApiController
    {
        [HttpPost("InscriptionReport")]
        public async Task<IActionResult> InscriptionReport([FromBody] Application.CuentaCorriente.Inscriptions.InscriptionReport.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("UnEnrollment")]
        public async Task<IActionResult> UnEnrollment([FromBody] Application.CuentaCorriente.Inscriptions.UnEnrollment.Command request)
        {
            // This action uses HandleResponse instead of HandleResult, so its handler's reply is
            // passed to that helper.
            return HandleResponse(await Mediator.Send(request));
        }
    }
}
