/*
 * Exposes approving an inscription and fetching enrolled courses. Both are POST actions whose
 * Command is read from the JSON body.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/Inscriptions")]
    public class InscriptionsController : BaseApiController
    {
        [HttpPost("Approve")]
        public async Task<IActionResult> Approve([FromBody] Application.Inscriptions.Approve.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Although named as a lookup, GetCoursesEnrolled takes a Command from the body of a POST.
        /// </summary>
        [HttpPost("GetCoursesEnrolled")]
        public async Task<IActionResult> GetCoursesEnrolled([FromBody] Application.Inscriptions.GetCoursesEnrolled.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
