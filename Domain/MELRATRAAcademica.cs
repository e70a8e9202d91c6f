/*
 * Catalog row keyed by the string IdAcademica and holding a Grado text.
 */
using System;

namespace Domain
{
    public class MELRATRAAcademica
    {
        public string IdAcademica { get; set; }
        public string Grado { get; set; }
    }
}
