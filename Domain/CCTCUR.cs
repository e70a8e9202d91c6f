/*
 * CUR record with a number, an amount, a description and a generation date. It optionally links to
 * an agreement, because CATConveniosId is nullable.
 */
using System;

namespace Domain
{
    public class CCTCUR
    {
        public int Id { get; set; }
        public string NumberCUR { get; set; }
        public decimal AmountCUR { get; set; }
        public string DescriptionCUR { get; set; }
        public DateTime GeneratedCUR { get; set; }
        public int? CATConveniosId { get; set; }
        public CATConvenios CATConvenios { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
