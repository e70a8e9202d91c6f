/*
 * Requires IdComunidad and ComunidadLengua to be non-empty; Create and Edit apply it to their
 * Commands' entity.
 */
using Domain;
using FluentValidation;

namespace Application.MELRATRAComunidades
{
    public class MELRATRAComunidadValidator:AbstractValidator<MELRATRAComunidad>
    {
        public MELRATRAComunidadValidator()
        {
            RuleFor(x=>x.IdComunidad).NotEmpty();
            RuleFor(x=>x.ComunidadLengua).NotEmpty();
        }
    }
}
