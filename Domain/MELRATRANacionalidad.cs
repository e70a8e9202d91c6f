/*
 * Keyed on the string IdNacionalidad by DataContext, which registers it without a DbSet.
 */
using System;

namespace Domain
{
    public class MELRATRANacionalidad
    {
        public string IdNacionalidad { get; set; }
        public string Nacionalidad { get; set; }
    }
}
