using System;

namespace Application.Archives
{
    /// <summary>
    /// A stored file: its id and the name it is kept under.
    /// </summary>
    public class FileUploadResult
    {
        public Guid Id { get; set; }
        public string FileName { get; set; }
    }
}
