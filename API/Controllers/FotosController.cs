/*
 * Handles photo uploads, deletion and choosing the main photo under api/Fotos, with each request
 * sent to its MediatR handler.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    [Route("api/Fotos")]
    public class FotosController : BaseApiController
    {
        /// <summary>
        /// Add binds from form data, so the Command can carry an uploaded file. Program.cs
        /// registers FotoAccessor as IFotoAccessor, and it writes files under the web root.
        /// </summary>
        [HttpPost("Add")]
        public async Task<IActionResult> Add([FromForm] Application.Fotos.Add.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.Fotos.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("SetMain")]
        public async Task<IActionResult> SetMain([FromBody] Application.Fotos.SetMain.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
