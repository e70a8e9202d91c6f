using Domain;
using FluentValidation;

namespace Application.MELRATRARenglones
{
    /// <summary>
    /// Rejects a renglon whose key or text is null, empty or whitespace.
    /// </summary>
    public class MELRATRARenglonValidator:AbstractValidator<MELRATRARenglon>
    {
        public MELRATRARenglonValidator()
        {
            RuleFor(x=>x.IdRenglon).NotEmpty();
            RuleFor(x=>x.Renglon).NotEmpty();
        }
    }
}
