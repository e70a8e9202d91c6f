/*
 * Plain data holders with auto-properties only and no logic: an approved course with its code,
 * name and edition, a document link per course edition, and a grade with its edition id and
 * document link.
 */
using System;

namespace Application
{
    public class ApprovedCoursesJson{
        public int Id { get; set; }
        public String CodigoCurso { get; set; }
        public String Nombre { get; set; }
        public int Edicion { get; set; }
    }

    public class DocsXStudentsJson{
        public int Id { get; set; }
        public String CodigoEdicion { get; set; }
        public String Curso { get; set; }
        public String urlDoc { get; set; }
    }

    public class GradesJson{
        public int Id { get; set; }
        public String CodigoEdicion { get; set; }
        public String Nombre { get; set; }
        public String Nota { get; set; }
        public int EdicionId { get; set; }
        public String urlDoc { get; set; }
    }
}
