/*
 * Pairs an account type code with a transaction type code. The pair forms the composite key.
 */
using System;

namespace Domain
{
    public class CCTTiposTransXTipoCta
    {
        public int CodigoTipoCuenta { get; set; }
        public int CodigoTipoTransaccion { get; set; }
    }
}
