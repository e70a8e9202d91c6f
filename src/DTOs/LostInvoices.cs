/*
 * A flat record of a person's identifiers, account, fee amount, description and code, tied to one
 * receipt through IdRecibo.
 */
namespace Application.DTOs
{
    public class LostInvoices
    {
        public string Nombre { get; set; }
        public string CUI { get; set; }
        public string NIT { get; set; }
        public string Cuenta { get; set; }
        public decimal Arancel { get; set; }
        public string Descripcion { get; set; }
        public string Codigo { get; set; }
        public int IdRecibo { get; set; }
    }
}
