using Domain;
using FluentValidation;

namespace Application.CCTTiposDeTransacciones
{
    /// <summary>
    /// Each property below must be non-empty; for strings that rejects null, "" and whitespace, and
    /// for value types the default (0, false) also fails. Porcentaje and ValorFijo may be 0.
    /// </summary>
    public class CCTTiposDeTransaccionValidator : AbstractValidator<CCTTiposDeTransaccion>
    {
        /// <summary>
        /// Shared by the Create and Edit command validators, so any rule added here applies to
        /// both.
        /// </summary>
        public CCTTiposDeTransaccionValidator()
        {
            RuleFor(x => x.CodigoTipoTransaccion).NotEmpty();
            RuleFor(x => x.Descripcion).NotEmpty();
            RuleFor(x => x.Operacion).NotEmpty();
            RuleFor(x => x.Automatica).NotEmpty();
            RuleFor(x => x.DocumentoAmpara).NotEmpty();
            RuleFor(x => x.GeneraComision).NotEmpty();
            RuleFor(x => x.Porcentaje).NotNull();
            RuleFor(x => x.ValorFijo).NotNull();
            RuleFor(x => x.Operador).NotEmpty();
            RuleFor(x => x.tipoDoc).NotEmpty();
            RuleFor(x => x.ImprimeRecibo).NotEmpty();
        }
    }
}
