/*
 * Dependency row that points to its entity through a string entity id.
 */
using System;

namespace Domain
{
    public class MELRATRADependencia
    {
        public int Id { get; set; }
        public string Dependencia { get; set; }
        public string MELRATRAEntidadIdEntidad { get; set; }
    }
}
