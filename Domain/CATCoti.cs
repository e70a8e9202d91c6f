/*
 * Quotation record with letter-style text: recipient, greeting, description, notes, signer name
 * and post. It also holds a stored file reference, a span from StartedAt to EndedAt and audit
 * timestamps. Convenio is a plain int, not a navigation.
 */
using System;

namespace Domain
{
    public class CATCoti
    {
        public int Id { get; set; }
        public int Convenio { get; set; }
        public string Correlativo { get; set; }
        public string Dependencia { get; set; }
        public string Destinatario { get; set; }
        public string Saludo { get; set; }
        public string Descripcion { get; set; }
        public string Notas { get; set; }
        public string Nombre { get; set; }
        public string Puesto { get; set; }
        public string Archivo { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime EndedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
