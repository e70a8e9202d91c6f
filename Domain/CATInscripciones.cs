/*
 * One user's enrollment in one edition. It carries both foreign keys with their navigations, a
 * creation date, an institutional code, an integer state and an Activo flag.
 */
using System;

namespace Domain
{
    public class CATInscripciones
    {
        public int Id { get; set; }
        public string AppUserId { get; set; }
        public AppUser AppUser { get; set; }
        public int CATEdicionesId { get; set; }
        public CATEdiciones CATEdiciones { get; set; }
        public DateTime FechaCreacion { get; set; }
        public string CodigoInstitucional { get; set; }
        public int Estado { get; set; }
        public string Institucion { get; set; }
        public bool Activo { get; set; }
    }
}
