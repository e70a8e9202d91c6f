/*
 * Abstracts storing an uploaded form file for an entity type, and deleting a stored file by name
 * and type.
 */
using System.Threading.Tasks;
using Application.Archives;
using Microsoft.AspNetCore.Http;

namespace Application.Interfaces
{
    public interface IFileAccessor
    {
        Task<FileUploadResult> AddFile(IFormFile file, string entitiy_type);
        bool DeleteFile(string file_name, string entity_type);
    }
}
