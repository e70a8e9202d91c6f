/*
 * Metadata for a stored file without its content: name, content type, size as a decimal,
 * description, and created and updated timestamps.
 */
using System;

namespace Application.DTOs
{
    public class FileStorageBlobDto
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public decimal FileLength { get; set; }
        public string DescriptionFile { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdateAt { get; set; }
    }
}
