/*
 * Row of the keyless CCTCuentas view. EF Core can query it, but it cannot track or save it.
 */
using System;

namespace Domain
{
    public class CCTCuentasView
    {
        public string TipoDeCuenta { get; set; }
        public DateTime Fecha { get; set; }
        public string Descripcion { get; set; }
        public int TipoTransaccion { get; set; }
        public string CodigoCuenta { get; set; }
        public string TipoCuenta { get; set; }
        public decimal Valor { get; set; }
    }
}
