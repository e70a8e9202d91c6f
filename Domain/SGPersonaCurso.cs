/*
 * Links a row to a course catalog entry through CATCursoId.
 */
using System;

namespace Domain
{
    public class SGPersonaCurso
    {
        public int Id { get; set; }
        public int CATCursoId { get; set; }
        public CATCurso CATCurso { get; set; }
    }
}
