/*
 * Abstracts photo storage: uploading a form file keyed by an id, or by a value with an image flag,
 * and deleting by id and image name.
 */
using System.Threading.Tasks;
using Application.Fotos;
using Microsoft.AspNetCore.Http;

namespace Application.Interfaces
{
    public interface IFotoAccessor
    {
        Task<FotoUploadResult> AddFoto(IFormFile file, string Id);
        Task<FotoUploadResult> AddPhoto(IFormFile file, string value, bool image);
        bool DeleteFoto(string id, string imageName);
    }
}
