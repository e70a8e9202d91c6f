/*
 * Serves profile details at GET api/Profiles/ProfileDetails, with the Query read from the query
 * string.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/Profiles")]
    public class ProfilesController : BaseApiController
    {
        [HttpGet("ProfileDetails")]
        public async Task<IActionResult> ProfileDetails([FromQuery] Application.Profiles.ProfileDetails.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
