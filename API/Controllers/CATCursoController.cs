/*
 * Maps twelve endpoints onto MediatR requests: Create, CreateCourse and Update are POSTs bound
 * from form data, and nine GET queries are bound from the query string. Each action is a one-line
 * forward, so validation and data access live in the handlers, and every reply passes through
 * HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CATCurso")]
    public class CATCursoController : BaseApiController
    {
        /// <summary>
        /// Form binding means clients post form fields, multipart or url-encoded, and a JSON body
        /// will not bind here.
        /// </summary>
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromForm] Application.CATCurso.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// This is a separate command type from Create, so it reaches its own handler.
        /// </summary>
        [HttpPost("CreateCourse")]
        public async Task<IActionResult> CreateCourse([FromForm] Application.CATCurso.CreateCourse.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Each public property of the query is filled from the URL parameter of the same name.
        /// </summary>
        [HttpGet("Grades")]
        public async Task<IActionResult> Grades([FromQuery] Application.CATCurso.Grades.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CATCurso.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListApprovedCourses")]
        public async Task<IActionResult> ListApprovedCourses([FromQuery] Application.CATCurso.ListApprovedCourses.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListByCategory")]
        public async Task<IActionResult> ListByCategory([FromQuery] Application.CATCurso.ListByCategory.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// ListByCategory and this action use different query types, so each has its own handler.
        /// </summary>
        [HttpGet("ListByCategoryFilter")]
        public async Task<IActionResult> ListByCategoryFilter([FromQuery] Application.CATCurso.ListByCategoryFilter.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListByProfessor")]
        public async Task<IActionResult> ListByProfessor([FromQuery] Application.CATCurso.ListByProfessor.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListCourses")]
        public async Task<IActionResult> ListCourses([FromQuery] Application.CATCurso.ListCourses.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("ListStudentsGrade")]
        public async Task<IActionResult> ListStudentsGrade([FromQuery] Application.CATCurso.ListStudentsGrade.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// The handler's value is returned as an Ok object result through HandleResult, not as a
        /// file stream result.
        /// </summary>
        [HttpGet("PDFStudentsGrade")]
        public async Task<IActionResult> PDFStudentsGrade([FromQuery] Application.CATCurso.PDFStudentsGrade.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// This is a POST with form data like Create, and a successful null value still comes back
        /// as 404.
        /// </summary>
        [HttpPost("Update")]
        public async Task<IActionResult> Update([FromForm] Application.CATCurso.Update.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
