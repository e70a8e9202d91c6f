/*
 * Agreement request with requester and responsible-contact details. The entity is stored as plain
 * text rather than a key, and UpdatedAt is nullable while CreatedAt is required.
 */
using System;

namespace Domain
{
    public class CATSolicitudConvenio
    {
        public int Id { get; set; }
        public string NombreSolicitante { get; set; }
        public string NombreResponsable { get; set; }
        public string CorreoResponsable { get; set; }
        public string TelefonoResponsable { get; set; }
        public string Descripcion { get; set; }
        public string MELRATRAEntidad { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
