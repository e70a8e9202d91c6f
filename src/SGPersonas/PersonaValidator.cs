using Domain;
using FluentValidation;

namespace Application.SGPersonas
{
    public class PersonaValidator:AbstractValidator<SGPersona>
    {
        public PersonaValidator()
        {
            // NotEmpty refuses null, empty or whitespace strings and default values.
            RuleFor(x=>x.DPI).NotEmpty();
            RuleFor(x=>x.Nombres).NotEmpty();
            RuleFor(x=>x.Apellidos).NotEmpty();
            RuleFor(x=>x.CATDelegacionId).NotEmpty();
        }
    }
}
