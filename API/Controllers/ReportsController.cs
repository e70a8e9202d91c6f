/*
 * Produces enrolment, grade and movement reports. Most actions POST a Command in the JSON body,
 * and EnrollReport reads a Query from the query string. Every reply goes through HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/Reports")]
    public class ReportsController : BaseApiController
    {
        /// <summary>
        /// The Export actions are separate routes from the plain EnrollmentReport and
        /// MovementReport actions, and they take their own Command types.
        /// </summary>
        [HttpPost("EnrollmentReportExport")]
        public async Task<IActionResult> EnrollmentReportExport([FromBody] Application.Reports.EnrollmentReportExport.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// EnrollReport is a GET, so its filters come as query-string keys, unlike the POSTed
        /// reports beside it.
        /// </summary>
        [HttpGet("EnrollReport")]
        public async Task<IActionResult> EnrollReport([FromQuery] Application.Reports.EnrollReport.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("EnrollmentReport")]
        public async Task<IActionResult> EnrollmentReport([FromBody] Application.Reports.EnrollmentReport.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("GradesReport")]
        public async Task<IActionResult> GradesReport([FromBody] Application.Reports.GradesReport.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("MovementReport")]
        public async Task<IActionResult> MovementReport([FromBody] Application.Reports.MovementReport.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("MovementReportExport")]
        public async Task<IActionResult> MovementReportExport([FromBody] Application.Reports.MovementReportExport.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
