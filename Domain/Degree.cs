/*
 * Stores a diploma URL against a Dpi string, keyed by Id.
 */
using System;

namespace Domain
{
    public class Degree
    {
        public int Id { get; set; }
        public string Dpi { get; set; }
        public string Url { get; set; }
    }
}
