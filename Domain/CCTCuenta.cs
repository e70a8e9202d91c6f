/*
 * Account balance row. DataContext keys it on IdCliente plus Cuenta, so one client can hold
 * several accounts and the same account number can repeat across different clients.
 */
using System;

namespace Domain
{
    public class CCTCuenta
    {
        public string IdCliente { get; set; }
        public string Cuenta { get; set; }
        public int CodigoTipoCuenta { get; set; }
        public DateTime FechaApertura { get; set; }
        public decimal SaldoInicial { get; set; }
        public decimal SaldoActual { get; set; }
        public DateTime FechaUltimoMovimiento { get; set; }
        public string Descripcion { get; set; }
        public decimal LimiteDeCredito { get; set; }
        public int diasPlazo { get; set; }
    }
}
