/*
 * Exposes permission operations under api/RPTPermissions: creating and editing, listing
 * permissions several ways, adding a new one and updating permissions in bulk. Each action sends
 * its request to the matching MediatR handler and returns HandleResult.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    /// <summary>
    /// Actions are reached under this prefix; for example, NewPerm becomes POST
    /// api/RPTPermissions/NewPerm.
    /// </summary>
    [Route("api/RPTPermissions")]
    public class RPTPermissionsController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.RPTPermissions.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.RPTPermissions.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// ListAllPerms and ListPerms are lists, but they take a Command from a POST body.
        /// </summary>
        [HttpPost("ListAllPerms")]
        public async Task<IActionResult> ListAllPerms([FromBody] Application.RPTPermissions.ListAllPerms.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// ListNewPerms is the only GET here, so its Query is read from the query string.
        /// </summary>
        [HttpGet("ListNewPerms")]
        public async Task<IActionResult> ListNewPerms([FromQuery] Application.RPTPermissions.ListNewPerms.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("ListPerms")]
        public async Task<IActionResult> ListPerms([FromBody] Application.RPTPermissions.ListPerms.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("NewPerm")]
        public async Task<IActionResult> NewPerm([FromBody] Application.RPTPermissions.NewPerm.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("UpdatePermissions")]
        public async Task<IActionResult> UpdatePermissions([FromBody] Application.RPTPermissions.UpdatePermissions.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
