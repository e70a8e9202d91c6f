/*
 * Keyed on IdDeparta by DataContext, which registers it without a DbSet.
 */
using System;

namespace Domain
{
    public class MELRATRADepartamento
    {
        public string IdDeparta { get; set; }
        public string Departamento { get; set; }
    }
}
