/*
 * A flat record of a convenio request: who asked, who is responsible and how to reach them, the
 * timestamps and the attached files.
 */
using System;
using System.Collections.Generic;

namespace Application.DTOs
{
    public class CATSolicitudConvenioDto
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
        /// <summary>
        /// Unlike CATConveniosDto.Files, this list has no initialiser and stays null until
        /// assigned.
        /// </summary>
        public List<CATConveniosFilesDTO> Files { get; set; }
    }
}
