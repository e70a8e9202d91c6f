/*
 * Catalog row that pairs an Id with a year number.
 */
using System;

namespace Domain
{
    public class CATAnio
    {
        public int Id { get; set; }
        public int Anio { get; set; }
    }
}
