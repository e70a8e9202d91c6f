/*
 * Exposes three GET queries, IndividualDetailed, IndividualDetailedList and List, each bound from
 * the query string and forwarded to its own MediatR handler.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/CAT_Ediciones")]
    public class CAT_EdicionesController : BaseApiController
    {
        /// <summary>
        /// A failed Result yields 400 with its Error, and a successful one with no value yields
        /// 404.
        /// </summary>
        [HttpGet("IndividualDetailed")]
        public async Task<IActionResult> IndividualDetailed([FromQuery] Application.CAT_Ediciones.IndividualDetailed.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("IndividualDetailedList")]
        public async Task<IActionResult> IndividualDetailedList([FromQuery] Application.CAT_Ediciones.IndividualDetailedList.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CAT_Ediciones.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
