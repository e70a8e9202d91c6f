/*
 * Rejects agreement DTOs whose entity id or edition id is empty, meaning null or its type's
 * default value.
 */
using Application.DTOs;
using FluentValidation;

namespace Application.CAT_Convenios
{
    public class CATConveniosValidator : AbstractValidator<CATConveniosDto>
    {
        public CATConveniosValidator()
        {
            RuleFor(x => x.MELRATRAEntidadIdEntidad).NotEmpty();
            RuleFor(x => x.CATEdicionesId).NotEmpty();
        }
    }
}
