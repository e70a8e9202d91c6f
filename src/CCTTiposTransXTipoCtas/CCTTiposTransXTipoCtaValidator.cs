/*
 * Applies FluentValidation rules to a CCTTiposTransXTipoCta: CodigoTipoCuenta and
 * CodigoTipoTransaccion must both be non-empty, so a default or zero key fails.
 */
using Domain;
using FluentValidation;

namespace Application.CCTTiposTransXTipoCtas
{
    public class CCTTiposTransXTipoCtaValidator : AbstractValidator<CCTTiposTransXTipoCta>
    {
        public CCTTiposTransXTipoCtaValidator()
        {
            RuleFor(x => x.CodigoTipoCuenta).NotEmpty();
            RuleFor(x => x.CodigoTipoTransaccion).NotEmpty();
        }
    }
}
