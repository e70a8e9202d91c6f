/*
 * Carries one edition row for the edition list: its Id, its account code and a display text of its
 * date range.
 */
namespace Application.CAT_Ediciones
{
    public class Response
    {
        public int Id { get; set; }
        public string Codigo { get; set;}
        public string Fechas { get; set;}
    }
}
