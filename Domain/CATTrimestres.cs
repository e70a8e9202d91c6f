/*
 * Named quarter row tied to a year number.
 */
using System;

namespace Domain
{
    public class CATTrimestres
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public int Year { get; set; }
    }
}
