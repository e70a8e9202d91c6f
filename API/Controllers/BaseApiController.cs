/*
 * Serves as the base for the API controllers: derived actions send requests through Mediator and
 * map the replies with one of two helpers.
 */
using Application.Core;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace API.Controllers
{
    /// <summary>
    /// Sends each request through MediatR and turns the handler's Result or Response into HTTP.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class BaseApiController : ControllerBase
    {
        private IMediator _mediator;

        /// <summary>
        /// Resolved from the request's services on first use, then cached in the field for this
        /// controller instance.
        /// </summary>
        protected IMediator Mediator => _mediator ??= HttpContext.RequestServices.GetService<IMediator>();

        protected ActionResult HandleResult<T>(Result<T> result)
        {
            if (result == null) return NotFound();
            if (result.IsSuccess && result.Value != null) return Ok(result.Value);
            // A success with a null value counts as not found.
            if (result.IsSuccess && result.Value == null) return NotFound();
            return BadRequest(result.Error);
        }

        protected ActionResult HandleResponse<T>(Response<T> response)
        {
            if (response == null) return NotFound();
            // The 400 body is the whole response, not a single error field.
            if (response.Error) return BadRequest(response);
            return Ok(response);
        }
    }
}
