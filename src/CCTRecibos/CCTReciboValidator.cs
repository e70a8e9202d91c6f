/*
 * Requires client, account, issue date, amount and state on a receipt; Edit.CommandValidator
 * applies these rules to incoming receipts.
 */
using FluentValidation;
using Domain;


namespace Application.CCTRecibos
{
    public class CCTReciboValidator : AbstractValidator<CCTRecibo>
    {

        public CCTReciboValidator()
        {
           
            RuleFor(x => x.IdCliente).NotEmpty();
            RuleFor(x => x.Cuenta).NotEmpty();
            RuleFor(x => x.FechaEmision).NotEmpty();
            // NotEmpty also rejects a default value, so an amount of 0 fails.
            RuleFor(x => x.Monto).NotEmpty();
            RuleFor(x => x.Estado).NotEmpty();
           


        }

    }
}
