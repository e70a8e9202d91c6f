/*
 * Account type whose code is the key and is never generated by the database.
 */
using System;

namespace Domain
{
    public class CCTTiposDeCuenta
    {
        public int CodigoTipoCuenta { get; set; }
        public string Descripcion { get; set; }
        public string CreditoDebito { get; set; }
    }
}
