/*
 * Rejects a CCTTiposDeCuenta whose CodigoTipoCuenta, Descripcion or CreditoDebito is empty.
 * CodigoTipoCuenta is an int elsewhere, so a value of 0 also fails here.
 */
using Domain;
using FluentValidation;

namespace Application.CCTTiposDeCuentas
{
    public class CCTTiposDeCuentaValidator : AbstractValidator<CCTTiposDeCuenta>
    {
        public CCTTiposDeCuentaValidator()
        {
            RuleFor(x => x.CodigoTipoCuenta).NotEmpty();
            RuleFor(x => x.Descripcion).NotEmpty();
            RuleFor(x => x.CreditoDebito).NotEmpty();
        }
    }
}
