/*
 * Links a user id to a course id, with request and institutional code strings.
 */
namespace Application.DTOs
{
    public class InscriptionsDto
    {
        public int Id { get; set; }
        public string AppUserId { get; set; }
        public int CodigoCursoId { get; set; }
        public string Solicitud { get; set; }
        public string CodigoInstitucional { get; set; }
    }
}
