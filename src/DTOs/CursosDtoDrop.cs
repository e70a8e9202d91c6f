/*
 * A minimal course shape that holds only the Id, code and name.
 */
namespace Application.DTOs
{
    public class CursosDtoDrop
    {
        public int Id { get; set; }
        public string CodigoCurso { get; set; }
        public string Nombre { get; set; }
    }
}
