/*
 * Metadata for a stored file: name, byte length as a long, content type, description and audit
 * timestamps. CATFile refers to it by int.
 */
using System;

namespace Domain
{
    public class FileStorageBlob
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public long FileLength { get; set; }
        public string ContentType { get; set; }
        public string DescriptionFile { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
