/*
 * Keyed on the string IdIdentidad by DataContext, which registers it without a DbSet.
 */
using System;

namespace Domain
{
    public class MELRATRAIdentidad
    {
        public string IdIdentidad { get; set; }
        public string Identidad { get; set; }
    }
}
