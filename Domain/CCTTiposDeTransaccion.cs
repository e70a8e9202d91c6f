/*
 * Transaction type definition with text flags and pricing fields. Its CodigoTipoTransaccion key is
 * never generated by the database, so every insert must set it, and a code left at 0 is stored as
 * 0.
 */
using System;

namespace Domain
{
    public class CCTTiposDeTransaccion
    {
        public int CodigoTipoTransaccion { get; set; }
        public string Descripcion { get; set; }
        public string Operacion { get; set; }
        public string Automatica { get; set; }
        public string DocumentoAmpara { get; set; }
        public string GeneraComision { get; set; }
        public decimal Porcentaje { get; set; }
        public decimal ValorFijo { get; set; }
        public string Operador { get; set; }
        public string tipoDoc { get; set; }
        public string ImprimeRecibo { get; set; }
    }
}
