/*
 * Bank payment record with a slip number, student identifiers, an amount, cash and cheque columns
 * and a total, plus a Log text and an Error flag on each row. DataContext configures no key for
 * it, so EF Core uses Id by convention. It is exposed as the RIBTInap set.
 */
using System;

namespace Domain
{
    public class RITInap
    {
        public int Id { get; set; }
        public string Descripcion { get; set; }
        public string Agencia { get; set; }
        public DateTime Fecha { get; set; }
        public string Boleta { get; set; }
        public string CodigoCapacitacion { get; set; }
        public string NitEstudiante { get; set; }
        public string DpiEstudiante { get; set; }
        public decimal Monto { get; set; }
        public string NombreCompleto { get; set; }
        public string RecElectronico { get; set; }
        public decimal Efectivo { get; set; }
        public string ChequesPropios { get; set; }
        public string ChequesLocales { get; set; }
        public decimal Total { get; set; }
        public string Log { get; set; }
        public bool Error { get; set; }
    }
}
