/*
 * Keyed on the string IdMunicipio by DataContext, which registers it without a DbSet.
 */
using System;

namespace Domain
{
    public class MELRATRAMunicipio
    {
        public string IdMunicipio { get; set; }
        public string Municipio { get; set; }
    }
}
