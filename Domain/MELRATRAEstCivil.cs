/*
 * Keyed on the string IdEstCivil by DataContext, which registers it without a DbSet.
 */
using System;

namespace Domain
{
    public class MELRATRAEstCivil
    {
        public string IdEstCivil { get; set; }
        public string EstCivil { get; set; }
    }
}
