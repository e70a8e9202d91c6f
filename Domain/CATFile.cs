/*
 * Links a blob id to any record through the pair RecordId and RecordType.
 */
using System;

namespace Domain
{
    public class CATFile
    {
        public int Id { get; set; }
        public int RecordId { get; set; }
        public string RecordType { get; set; }
        public int FileStorageBlob { get; set; }
    }
}
