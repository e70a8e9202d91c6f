/*
 * Receipt issued on a client account. DataContext sets Id_Recibo as its key, because that name
 * does not fit the Id convention.
 */
using System;

namespace Domain
{
    public class CCTRecibo
    {
        public int Id_Recibo { get; set; }
        public string IdCliente { get; set; }
        public string Cuenta { get; set; }
        public DateTime FechaEmision { get; set; }
        public decimal Monto { get; set; }
        public string Estado { get; set; }
        public string CodigoQR { get; set; }
        public string UrlRecibo { get; set; }
    }
}
