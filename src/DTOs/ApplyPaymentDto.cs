/*
 * A flat payment record with no defaults: numbers start at zero, strings at null and GeneratedCUR
 * at DateTime.MinValue until set.
 */
using System;

namespace Application.DTOs
{
    public class ApplyPaymentDto
    {
        public int Convenio { get; set; }
        public decimal Monto { get; set; }
        public int N63A { get; set; }
        public string NumberCUR { get; set; }        
        public string DescriptionCUR { get; set; }
        public DateTime GeneratedCUR { get; set; }
        public decimal AmountCUR { get; set; }
    }
}
