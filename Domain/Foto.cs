/*
 * User photo keyed by a Guid, with an IsMain flag and the owning user's id.
 */
using System;

namespace Domain
{
    public class Foto
    {
        public Guid Id { get; set; }
        public string Url { get; set; }
        public bool IsMain { get; set; }
        public string AppUserId { get; set; }
    }
}
