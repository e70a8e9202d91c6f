/*
 * A flat record of one scheduled charge for an edition: amount, transaction type code, scheduled
 * date and who registered it. AplicaenInscripcion and ProcesoCargosAplicado are free strings, not
 * booleans.
 */
using System;

namespace Application.DTOs
{
    public class CCTPlanCuotasDto
    {
        public int Id { get; set; }
        public decimal Monto { get; set; }
        public int CodigoTipoTransaccion { get; set; }
        public DateTime FechaCobroProgramado { get; set; }
        public string AplicaenInscripcion { get; set; }
        public string ProcesoCargosAplicado { get; set; }
        public DateTime FechaRegistro { get; set; }
        public string UsarioRegistra { get; set; }
        public int CATEdicionesId { get; set; }
    }
}
