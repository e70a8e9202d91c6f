/*
 * Stores transaction codes as a single string for each course id.
 */
using System;

namespace Domain
{
    public class CCTExoneracionesTransXCursos
    {
        public int Id { get; set; }
        public int CATCursosId { get; set; }
        public string Transacciones { get; set; }
    }
}
