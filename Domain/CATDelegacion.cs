/*
 * Delegation catalog row. DataContext maps it to the table CATDelegacion instead of a name taken
 * from its DbSet.
 */
using System;

namespace Domain
{
    public class CATDelegacion
    {
        public int Id { get; set; }
        public int Clave { get; set; }
        public string Delegacion { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
