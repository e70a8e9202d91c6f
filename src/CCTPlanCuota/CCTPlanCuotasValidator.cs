/*
 * Declares required-value rules for a payment-plan entity: NotEmpty rejects null, empty strings
 * and each property type's default value, so a zero amount or zero edition id fails.
 */
using Domain;
using FluentValidation;

namespace Application.CCTPlanCuota
{
    public class CCTPlanCuotasValidator :AbstractValidator<CCTPlanCuotas>
    {
        public CCTPlanCuotasValidator()
        {
            RuleFor(x=>x.CATEdicionesId).NotEmpty();
            RuleFor(x=>x.Monto).NotEmpty();
            RuleFor(x=>x.CodigoTipoTransaccion).NotEmpty();
            RuleFor(x=>x.AplicaenInscripcion).NotEmpty();
            RuleFor(x=>x.ProcesoCargosAplicado).NotEmpty();
        }
    }
}
