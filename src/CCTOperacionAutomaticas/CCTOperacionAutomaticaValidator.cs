/*
 * Rejects an automatic operation whose client, account, transaction type, start period, end
 * period, fraction or value is empty. Create and Edit apply it to the entity inside their
 * commands.
 */
using Domain;
using FluentValidation;

namespace Application.CCTOperacionAutomaticas
{
    public class CCTOperacionAutomaticaValidator:AbstractValidator<CCTOperacionAutomatica>
    {
        public CCTOperacionAutomaticaValidator()
        { 
            RuleFor(x => x.IdCliente).NotEmpty();
            RuleFor(x => x.Cuenta).NotEmpty();
            // NotEmpty also rejects a type's default value, so a transaction code or period of 0
            // fails.
            RuleFor(x => x.CodigoTipoTransaccion).NotEmpty();
            RuleFor(x => x.PeriodoInicial).NotEmpty();
            RuleFor(x => x.PeriodoFinal).NotEmpty();
            RuleFor(x => x.Fraccion).NotEmpty();
            RuleFor(x => x.Valor).NotEmpty();
        }
    }
}
