/*
 * Bundles a convenio, its stored file blobs and a quotation, each created up front so none of them
 * starts null.
 */
using Domain;
using System.Collections.Generic;

namespace Application.DTOs
{
    public class ConvenioDTO
    {
        public CATConveniosDto Convenio { get; set; } = new CATConveniosDto();

        public List<FileStorageBlob> files { get; set; } = new List<FileStorageBlob>();

        public CATCotiDto Cotizacion { get; set; } = new CATCotiDto();
    }
}
