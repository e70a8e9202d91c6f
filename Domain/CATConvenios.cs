/*
 * Describes an agreement with an entity for one edition: its amounts, dates, participant count,
 * integer status codes and attached files. Each foreign key is named so that EF Core pairs it with
 * the navigation beside it by convention.
 */
using System;
using System.Collections.Generic;

namespace Domain
{
    public class CATConvenios
    {
        public int Id { get; set; }
        public decimal Monto { get; set; }
        public DateTime Fecha { get; set; }
        public bool Pagado { get; set; }
        public string DocumentoContable { get; set; }
        public string CodigoInstitucional { get; set; }
        public string Descripcion { get; set; }
        /// <summary>
        /// This name is the navigation name plus the principal key IdEntidad, so EF Core matches it
        /// to MELRATRAEntidad without extra configuration.
        /// </summary>
        public string MELRATRAEntidadIdEntidad { get; set; }
        public MELRATRAEntidad MELRATRAEntidad { get; set; }
        public int CATEdicionesId { get; set; }
        public CATEdiciones CATEdiciones { get; set; }
        public int Participantes { get; set; }
        public decimal Descuento { get; set; }
        public int MELRATRADependenciaId { get; set; }
        public DateTime FechaInicio { get; set; }
        public DateTime FechaFinal { get; set; }
        public int TipoConvenio { get; set; }
        public int PagoExoneracion { get; set; }
        public int EstadoConvenio { get; set; }
        /// <summary>
        /// Nullable, so an agreement can exist without a linked request.
        /// </summary>
        public int? CATSolicitudConveniosId { get; set; }
        public CATSolicitudConvenio CATSolicitudConvenios { get; set; }
        /// <summary>
        /// Starts as an empty list, so files can be added without a null check.
        /// </summary>
        public ICollection<CATConveniosFiles> Files { get; set; } = new List<CATConveniosFiles>();
    }
}
