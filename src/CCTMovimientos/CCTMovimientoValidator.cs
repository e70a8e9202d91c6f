/*
 * Declares FluentValidation rules for a CCTMovimiento: the client, account, transaction type and
 * number, date, amount and status must each be non-empty, and the constructor registers every
 * rule.
 */
using Domain;
using FluentValidation;

namespace Application.CCTMovimientos
{
    public class CCTMovimientoValidator : AbstractValidator<CCTMovimiento>
    {
        public CCTMovimientoValidator()
        {
            RuleFor(x => x.IdCliente).NotEmpty();
            RuleFor(x => x.Cuenta).NotEmpty();
            RuleFor(x => x.CodigoTipoTransaccion).NotEmpty();
            RuleFor(x => x.NumeroTransaccion).NotEmpty();
            RuleFor(x => x.Fecha).NotEmpty();
            RuleFor(x => x.Valor).NotEmpty();
            RuleFor(x => x.EstatusMovimiento).NotEmpty();
        }
    }
}
