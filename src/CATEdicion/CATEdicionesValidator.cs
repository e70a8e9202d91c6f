/*
 * Declares FluentValidation rules for CATEdiciones requiring Id, NumeroEdicion, CodigoCuenta and
 * FechaDeInicioInscripcion to be non-empty, so nulls and default values fail.
 */
namespace Application.CATEdicion
{
    using Application.DTOs;
    using Domain;
    using FluentValidation;

    public class CATEdicionesValidator : AbstractValidator<CATEdiciones>
    {
        public CATEdicionesValidator()
        {
            RuleFor(x => x.Id).NotEmpty();
            RuleFor(x => x.NumeroEdicion).NotEmpty();
            RuleFor(x => x.CodigoCuenta).NotEmpty();
            RuleFor(x => x.FechaDeInicioInscripcion).NotEmpty();
        }
    }
}
