/*
 * Message addressed to one user id, with a Visto flag and a date.
 */
using System;

namespace Domain
{
    public class UVNotificaciones
    {
        public int Id { get; set; }
        public string Notificar_a_AppUserid { get; set; }
        public string Mensaje { get; set; }
        public bool Visto { get; set; }
        public DateTime Fecha { get; set; }
    }
}
