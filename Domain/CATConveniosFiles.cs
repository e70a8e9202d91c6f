/*
 * Describes one file attached to an agreement through CATConveniosId.
 */
using System;

namespace Domain
{
    public class CATConveniosFiles
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public int CATConveniosId { get; set; }
    }
}
