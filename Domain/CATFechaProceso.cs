/*
 * Date range for a named process type, Tipo, within one edition referenced by CATEdicionesId.
 */
using System;

namespace Domain
{
    public class CATFechaProceso
    {
        public int Id { get; set; }
        public DateTime FechaInicio { get; set; }
        public DateTime FechaFinal { get; set; }
        public string Tipo { get; set; }
        public int CATEdicionesId { get; set; }
    }
}
