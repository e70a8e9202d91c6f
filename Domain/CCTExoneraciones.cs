/*
 * Exemption request for one student in one edition, keyed on Idcontrol by DataContext.
 * fecha_de_aprobacion is nullable while fecha_de_solicitud is required, and the requested
 * percentage is a decimal.
 */
using System;

namespace Domain
{
    public class CCTExoneraciones
    {
        public int Idcontrol { get; set; }
        public int Transacciones { get; set; }
        public string solicitado_por { get; set; }
        public string aprobado_por { get; set; }
        public DateTime fecha_de_solicitud { get; set; }
        public DateTime? fecha_de_aprobacion { get; set; }
        public int Estado { get; set; }
        public string Comentario { get; set; }
        public string razon_de_solicitud { get; set; }
        public decimal porcentaje_de_solicitud { get; set; }
        public string UserAlumnoId { get; set; }
        public int CATEdicionesId { get; set; }
        public CATEdiciones CATEdiciones { get; set; }
    }
}
