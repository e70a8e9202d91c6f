/*
 * FluentValidation rules requiring an exoneration's student, requester, reason and percentage to
 * be set; because the percentage is numeric, NotEmpty also rejects zero.
 */
using FluentValidation;
using Domain;


namespace Application.CCTExoneracion
{
    public class CCTExoneraccionesValidator :AbstractValidator<Domain.CCTExoneraciones>
    {
        public CCTExoneraccionesValidator()
        {
            RuleFor(x => x.UserAlumnoId).NotEmpty();            
            RuleFor(x => x.solicitado_por).NotEmpty();
            RuleFor(x => x.razon_de_solicitud).NotEmpty();
            RuleFor(x => x.porcentaje_de_solicitud).NotEmpty();
        }   
    }
}
