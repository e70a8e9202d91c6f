/*
 * A receipt record that carries, next to amount and status, card details, the card holder's name,
 * the expiry month and year, and a device fingerprint id. FechaEmision is a DateTime here, while
 * CCTRecibosDto holds it as a string.
 */
using System;

namespace Application.DTOs
{
    public class DtoCCTRecibos
    {
        public int Id_Recibo { get; set; }
        public string IdCliente { get; set; }
        public string Cuenta { get; set; }
        public DateTime FechaEmision { get; set; }
        public decimal Monto { get; set; }
        public string Estado { get; set; }
        public string CodigoQR { get; set; }
        public string UrlRecibo { get; set; }
        public string NumeroTargeta { get; set; }
        public string CCV { get; set; }
        public int MesCC { get; set; }
        public int AñoCC { get; set; }
        public string NombreTarjeta { get; set; }
        public string ApellidoTarjeta { get; set; }
        public string DeviceFingerPrintID { get; set; }
    }
}
