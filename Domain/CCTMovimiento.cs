/*
 * Account movement row. DataContext keys it on client, account, transaction type and transaction
 * number, so Id is not the key. Id is still filled by a PostgreSQL identity column. FechaAnulado
 * is nullable, unlike FechaRegistro.
 */
using System;

namespace Domain
{
    public class CCTMovimiento
    {
        public int Id { get; set; }
        public string IdCliente { get; set; }
        public string Cuenta { get; set; }
        public int CodigoTipoTransaccion { get; set; }
        public string NumeroTransaccion { get; set; }
        public DateTime Fecha { get; set; }
        public decimal Valor { get; set; }
        public string EstatusMovimiento { get; set; }
        public string UsuarioRegistro { get; set; }
        public DateTime FechaRegistro { get; set; }
        public string UsuarioAnulo { get; set; }
        public DateTime? FechaAnulado { get; set; }
        public bool Pagado { get; set; }
        public string DPI { get; set; }
        public string Nombre { get; set; }
        public string CodigoOperacion { get; set; }
        public string Hora { get; set; }
        public int NumeroDeDocumentoContable { get; set; }
        public int TipoPago { get; set; }
    }
}
