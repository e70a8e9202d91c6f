/*
 * Requires IdAcademica and Grado to be non-empty; Create and Edit apply it to their Commands'
 * entity.
 */
using Domain;
using FluentValidation;

namespace Application.MELRATRAAcademicas
{
    public class MELRATRAAcademicaValidator:AbstractValidator<MELRATRAAcademica>
    {
        public MELRATRAAcademicaValidator()
        {
            RuleFor(x=>x.IdAcademica).NotEmpty();
            RuleFor(x=>x.Grado).NotEmpty();
        }
    }
}
