/*
 * A receipt summary whose FechaEmision is a string, while DtoCCTRecibos holds it as a DateTime.
 */
namespace Application.DTOs
{
    public class CCTRecibosDto
    {
        public int Id { get; set; } 
        public string Cuenta { get; set; }
        public string FechaEmision { get; set; }
        public decimal Monto { get; set; }
        public string UrlRecibo { get; set; }
        public string NombreServicio { get; set; }
    }
}
