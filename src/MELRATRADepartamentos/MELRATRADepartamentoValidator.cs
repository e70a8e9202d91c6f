/*
 * Rejects a MELRATRADepartamento whose IdDeparta or Departamento is null or empty, using
 * FluentValidation's NotEmpty rule.
 */
using Domain;
using FluentValidation;

namespace Application.MELRATRADepartamentos
{
    public class MELRATRADepartamentoValidator:AbstractValidator<MELRATRADepartamento>
    {
        public MELRATRADepartamentoValidator()
        {
            RuleFor(x=>x.IdDeparta).NotEmpty();
            RuleFor(x=>x.Departamento).NotEmpty();
        }
    }
}
