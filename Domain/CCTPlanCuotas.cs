/*
 * Planned charge for an edition, with an amount, a transaction type code and a scheduled
 * collection date. Text flags mark whether it applies at enrollment and whether its charges were
 * applied, and registration audit fields follow.
 */
using System;

namespace Domain
{
    public class CCTPlanCuotas
    {
        public int Id { get; set; }
        public int CATEdicionesId { get; set; }
        public CATEdiciones CATEdiciones { get; set; }
        public decimal Monto { get; set; }
        public int CodigoTipoTransaccion { get; set; }
        public DateTime FechaCobroProgramado { get; set; }
        public string AplicaenInscripcion { get; set; }
        public string ProcesoCargosAplicado { get; set; }
        public DateTime FechaRegistro { get; set; }
        public string UsarioRegistra { get; set; }
    }
}
