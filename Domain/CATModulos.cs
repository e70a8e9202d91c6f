/*
 * Module and topic text belonging to a course through CATCursosId.
 */
using System;

namespace Domain
{
    public class CATModulos
    {
        public int Id { get; set; }
        public string Tema { get; set; }
        public string Modulo { get; set; }
        public int CATCursosId { get; set; }
    }
}
