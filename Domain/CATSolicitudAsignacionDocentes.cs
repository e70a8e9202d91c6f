/*
 * Teacher assignment request for one course, with an IsDeleted flag. Its payment date and fee may
 * be null.
 */
using System;

namespace Domain
{
    public class CATSolicitudAsignacionDocentes
    {
        public int Id { get; set; }
        public int CATCursosId { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? FechaPago { get; set; }
        public decimal? Honorarios { get; set; }
        public string TipoPago { get; set; }
    }
}
