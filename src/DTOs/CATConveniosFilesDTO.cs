/*
 * Pairs uploaded form files with descriptions, and StorageContent groups such entries under an Id
 * and a content type.
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;

namespace Application.DTOs
{
    public class CATConveniosFilesDTO
    {
        public int Id { get; set; }
        public IFormFile File { get; set; }
        public string Description { get; set; }
    }

    public class StorageContent
    {
        public int Id { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// Empty by default, not null.
        /// </summary>
        public List<CATConveniosFilesDTO> Files { get; set; } = new List<CATConveniosFilesDTO>();
    }
}
