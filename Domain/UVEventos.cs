/*
 * Named event with a date.
 */
using System;

namespace Domain
{
    public class UVEventos
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public DateTime Fecha { get; set; }
    }
}
