/*
 * Full course definition with descriptive text, media URLs, contact data and sale settings.
 * Editions in CATEdiciones point to a course through CATCursosId.
 */
using System;

namespace Domain
{
    public class CATCursos
    {
        public int Id { get; set; }
        public string CodigoCurso { get; set; }
        public string Nombre { get; set; }
        public string Objetivos { get; set; }
        public string Modalidad { get; set; }
        public string Contacto { get; set; }
        public string IFrame { get; set; }
        public string Competencias { get; set; }
        public string Perfil { get; set; }
        public string Metodologia { get; set; }
        public string Contenido { get; set; }
        public string Nivel { get; set; }
        public int Certificacion { get; set; }
        public string Phone { get; set; }
        public string imageUrl { get; set; }
        public string bannerUrl { get; set; }
        public bool is_active { get; set; }
        public string ImageCertificateUrl { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable, as are fechaLimitePago, CostoIVA and Vendible below, so stored rows may leave
        /// any of them empty.
        /// </summary>
        public int? CATEmpresasServicioAdministradorId { get; set; }
        public DateTime? fechaLimitePago { get; set; }
        public decimal? CostoIVA { get; set; }
        public bool? Vendible { get; set; }
    }
}
