/*
 * Catalog row keyed by the string IdEntidad, which agreements and dependencies reference.
 */
using System;

namespace Domain
{
    public class MELRATRAEntidad
    {
        public string IdEntidad { get; set; }
        public string Entidad { get; set; }
    }
}
