/*
 * Links a person, by string id, to an edition, by int id.
 */
using System;

namespace Domain
{
    public class CATCatedraticos
    {
        public int Id { get; set; }
        public int CATEdicionesId { get; set; }
        public string SGPersonaId { get; set; }
    }
}
