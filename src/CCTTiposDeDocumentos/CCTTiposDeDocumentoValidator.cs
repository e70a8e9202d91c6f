/*
 * Requires a document type's CodigoTipoDocumento and Nombre to be non-empty. Both Create and Edit
 * apply these rules to their payloads through their command validators.
 */
using Domain;
using FluentValidation;

namespace Application.CCTTiposDeDocumentos
{
    public class CCTTiposDeDocumentoValidator : AbstractValidator<CCTTiposDeDocumento>
    {
        public CCTTiposDeDocumentoValidator()
        {
            RuleFor(x => x.CodigoTipoDocumento).NotEmpty();
            RuleFor(x => x.Nombre).NotEmpty();
        }
    }
}
