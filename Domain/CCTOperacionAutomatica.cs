/*
 * Scheduled charge rule for a client account. Its key includes PeriodoInicial, so one account and
 * transaction type can hold several rules that start at different periods.
 */
using System;

namespace Domain
{
    public class CCTOperacionAutomatica
    {
        public string IdCliente { get; set; }
        public string Cuenta { get; set; }
        public int CodigoTipoTransaccion { get; set; }
        public int PeriodoInicial { get; set; }
        public int PeriodoFinal { get; set; }
        public int Fraccion { get; set; }
        public decimal Valor { get; set; }
        public string UsuarioRegistro { get; set; }
        public DateTime FechaRegistro { get; set; }
    }
}
