/*
 * Catalog row keyed by the string IdRenglon and holding a Renglon text.
 */
using System;

namespace Domain
{
    public class MELRATRARenglon
    {
        public string IdRenglon { get; set; }
        public string Renglon { get; set; }
    }
}
