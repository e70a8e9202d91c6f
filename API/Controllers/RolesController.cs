/*
 * Manages roles under api/Roles: creating, deleting, editing and listing them, assigning them and
 * removing a role from a user. Create, Delete, DeleteRolUser and ToAssing answer with
 * HandleResponse, while Edit and List answer with HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/Roles")]
    public class RolesController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.Roles.Create.Command request)
        {
            // This action replies through HandleResponse, unlike Edit and List.
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.Roles.Delete.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpPost("DeleteRolUser")]
        public async Task<IActionResult> DeleteRolUser([FromBody] Application.Roles.DeleteRolUser.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.Roles.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// List is the only GET, so its Query is bound from the query string.
        /// </summary>
        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.Roles.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("ToAssing")]
        public async Task<IActionResult> ToAssing([FromBody] Application.Roles.ToAssing.Command request)
        {
            return HandleResponse(await Mediator.Send(request));
        }
    }
}
