/*
 * Voucher issued on a client account, with an emission date, an amount and a text state.
 */
using System;

namespace Domain
{
    public class CCTVoucher
    {
        public int Id { get; set; }
        public string IdCliente { get; set; }
        public string Cuenta { get; set; }
        public DateTime FechaEmision { get; set; }
        public decimal Monto { get; set; }
        public string Estado { get; set; }
    }
}
