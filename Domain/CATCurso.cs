/*
 * Minimal course catalog row with a description and a code.
 */
using System;

namespace Domain
{
    public class CATCurso
    {
        public int Id { get; set; }
        public string Descripcion { get; set; }
        public string Codigo { get; set; }
    }
}
