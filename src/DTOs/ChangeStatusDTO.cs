/*
 * Three shapes: a status change naming a convenio with uploaded files, a payment applied to a
 * convenio, and one uploaded file with its description.
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;

namespace Application.DTOs
{
    public class ChangeStatusDTO
    {
        public int Id { get; set; }
        public int IdConvenio { get; set; }
        /// <summary>
        /// Not initialised, so this list is null until bound.
        /// </summary>
        public List<ArchivosConvenio> Files { get; set; }
    }

    public class ApplyPaymentConvenio
    {
        public int IdConvenio { get; set; }
        public decimal Monto { get; set; }
        public string DocumentoContable { get; set; }
    }
    public class ArchivosConvenio
    {
        public IFormFile File { get; set; }
        public string Description { get; set; }
    }
}
