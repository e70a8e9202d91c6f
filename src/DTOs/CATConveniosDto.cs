/*
 * A flat record of a convenio's amounts, dates, flags and keys, plus its attached file entries.
 * Only Files is initialised, and every other member keeps its type default until assigned.
 */
using System;
using System.Collections.Generic;

namespace Application.DTOs
{
    public class CATConveniosDto
    {
        public int Id { get; set; }
        public decimal Monto { get; set; }
        public DateTime Fecha { get; set; }
        public bool Pagado { get; set; }
        public string DocumentoContable { get; set; }
        public string CodigoInstitucional { get; set; }
        public string Descripcion { get; set; }
        public string MELRATRAEntidadIdEntidad { get; set; }
        public int CATEdicionesId { get; set; }
        public int Participantes { get; set; }
        public decimal Descuento { get; set; }
        public int MELRATRADependencia { get; set; }
        public DateTime FechaInicio { get; set; }
        public DateTime FechaFinal { get; set; }
        public int TipoConvenio { get; set; }
        public int PagoExoneracion { get; set; }
        public int EstadoConvenio { get; set; }
        public int SolicitudId { get; set; }
        public string Curso { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add to or iterate Files without
        /// a null check unless it is reassigned.
        /// </summary>
        public List<CATConveniosFilesDTO> Files { get; set; } = new List<CATConveniosFilesDTO>();
    }
}
