/*
 * Declares the field rules that Create and Edit apply to an account before it is saved.
 */
using FluentValidation;

namespace Application.CCTCuentas
{

    public class CCTCuentaValidator : AbstractValidator<Domain.CCTCuenta>
    {
        public CCTCuentaValidator()
        {
            RuleFor(x => x.IdCliente).NotEmpty();
            RuleFor(x => x.Cuenta).NotEmpty();
            RuleFor(x => x.FechaApertura).NotEmpty();
            // Only NotNull is checked for the two balances, so a zero balance passes, whereas
            // NotEmpty also rejects a default value.
            RuleFor(x => x.SaldoInicial).NotNull();
            RuleFor(x => x.SaldoActual).NotNull();
            RuleFor(x => x.Descripcion).NotEmpty();
            RuleFor(x => x.LimiteDeCredito).NotEmpty();
            RuleFor(x => x.diasPlazo).NotEmpty();
        }
    }
}
