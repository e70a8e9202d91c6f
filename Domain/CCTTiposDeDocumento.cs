/*
 * Document type code and name. The code is the key and is never generated by the database.
 */
using System;

namespace Domain
{
    public class CCTTiposDeDocumento
    {
        public int CodigoTipoDocumento { get; set; }
        public string Nombre { get; set; }
    }
}
