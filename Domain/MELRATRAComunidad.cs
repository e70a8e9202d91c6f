/*
 * Catalog row keyed by the string IdComunidad and holding a ComunidadLengua text.
 */
using System;

namespace Domain
{
    public class MELRATRAComunidad
    {
        public string IdComunidad { get; set; }
        public string ComunidadLengua { get; set; }
    }
}
