/*
 * Catalog row that pairs an Id with a month name.
 */
using System;

namespace Domain
{
    public class CATMes
    {
        public int Id { get; set; }
        public string Mes { get; set; }
    }
}
