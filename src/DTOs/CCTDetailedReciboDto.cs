/*
 * A flat receipt view that combines course, student and edition labels with an amount, and carries
 * the issue date and the edition number as strings, not typed values.
 */
namespace Application.DTOs
{
    public class CCTDetailedReciboDto
    {
        public int Id { get; set; }
        public string CodigoCurso { get; set; }
        public string NombreCurso { get; set; }
        public string Alumno { get; set; }
        public string EmisionRecibo { get; set; }
        public string NumeroEdicion { get; set; }
        public decimal Monto { get; set; }
        public int numeroRecibo { get; set; }
    }
}
