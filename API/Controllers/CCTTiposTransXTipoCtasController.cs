/*
 * Routes CCTTiposTransXTipoCtas requests to their MediatR handlers through the same bind, Send and
 * HandleResult path. Besides the create, delete, details, edit and list actions, it adds a
 * GetTransactionByTypeAccount lookup. Write actions take a JSON body, and GET actions take
 * query-string values.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace API.Controllers
{
    /// <summary>
    /// The routes combine with this prefix; for example, Edit becomes POST
    /// api/CCTTiposTransXTipoCtas/Edit.
    /// </summary>
    [Route("api/CCTTiposTransXTipoCtas")]
    public class CCTTiposTransXTipoCtasController : BaseApiController
    {
        [HttpPost("Create")]
        public async Task<IActionResult> Create([FromBody] Application.CCTTiposTransXTipoCtas.Create.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Delete")]
        public async Task<IActionResult> Delete([FromBody] Application.CCTTiposTransXTipoCtas.Delete.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("Details")]
        public async Task<IActionResult> Details([FromQuery] Application.CCTTiposTransXTipoCtas.Details.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpPost("Edit")]
        public async Task<IActionResult> Edit([FromBody] Application.CCTTiposTransXTipoCtas.Edit.Command request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        /// <summary>
        /// Reached at GET api/CCTTiposTransXTipoCtas/GetTransactionByTypeAccount, with the Query's
        /// properties supplied as query-string keys.
        /// </summary>
        [HttpGet("GetTransactionByTypeAccount")]
        public async Task<IActionResult> GetTransactionByTypeAccount([FromQuery] Application.CCTTiposTransXTipoCtas.GetTransactionByTypeAccount.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }

        [HttpGet("List")]
        public async Task<IActionResult> List([FromQuery] Application.CCTTiposTransXTipoCtas.List.Query request)
        {
            return HandleResult(await Mediator.Send(request));
        }
    }
}
