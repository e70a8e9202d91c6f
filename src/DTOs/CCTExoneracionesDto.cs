/*
 * A flat record of an exemption request: who asked and who approved, when, its state, reason and
 * requested percentage, tied to a student and an edition.
 */
using System;

namespace Application.DTOs
{
    public class CCTExoneracionesDto
    {
        public int Idcontrol { get; set; }
        public int Transacciones { get; set; }
        public string solicitado_por { get; set; }
        public string aprobado_por { get; set; }
        public DateTime fecha_de_solicitud { get; set; }
        /// <summary>
        /// Nullable, unlike fecha_de_solicitud, so this date can be absent.
        /// </summary>
        public DateTime? fecha_de_aprobacion { get; set; }
        public int Estado { get; set; }
        public string Comentario { get; set; }
        public string razon_de_solicitud { get; set; }
        public decimal porcentaje_de_solicitud { get; set; }
        public string UserAlumnoId { get; set; }
        public int CATEdicionesId { get; set; }
    }
}
