/*
 * Records a payment slip whose amount and payment date are stored as strings. It links to a person
 * through the string SGPersonaId, which matches SGPersona's string AppUserId key, and to one
 * person-course row.
 */
using System;

namespace Domain
{
    public class Boleta
    {
        public int Id { get; set; }
        public string NumeroTransaccionRecibo { get; set; }
        public string NumeroBoleta { get; set; }
        public string Monto { get; set; }
        public string FechaPago { get; set; }
        public int CATMetodoPagoId { get; set; }
        public bool Status { get; set; }
        public string SGPersonaId { get; set; }
        public SGPersona SGPersona { get; set; }
        public int SGPersonaCursoId { get; set; }
        public SGPersonaCurso SGPersonaCurso { get; set; }
    }
}
