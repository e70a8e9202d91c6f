/*
 * Returns a notification count at GET api/Notifications/Count, with the Query bound from the query
 * string and run by its handler.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/Notifications")]
    public class NotificationsController : BaseApiController
    {
        [HttpGet("Count")]
        public async Task<IActionResult> Count([FromQuery] Application.Notifications.Count.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
