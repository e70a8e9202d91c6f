/*
 * Links a user id to an entity that is stored as text.
 */
using System;

namespace Domain
{
    public class EntityByRole
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string MELRATRAEntidad { get; set; }
    }
}
