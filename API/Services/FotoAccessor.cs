using System;
using System.IO;
using System.Threading.Tasks;
using Application.Fotos;
using Application.Interfaces;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace API.Services
{
    /// <summary>
    /// Keeps uploaded photos under the web root, where they are served as static files; the name
    /// it gives back is the file's path under that root.
    /// </summary>
    public class FotoAccessor : IFotoAccessor
    {
        private readonly IWebHostEnvironment _env;

        public FotoAccessor(IWebHostEnvironment env)
        {
            _env = env;
        }

        public Task<FotoUploadResult> AddFoto(IFormFile file, string Id)
        {
            var id = Guid.NewGuid();
            return Save(file, id, $"fotos/{Id}/{id}{Path.GetExtension(file.FileName)}");
        }

        // A course's cover and banner are named after its code, so a new upload replaces the old one.
        public Task<FotoUploadResult> AddPhoto(IFormFile file, string value, bool image)
        {
            if (file == null) return Task.FromResult<FotoUploadResult>(null);
            return Save(file, Guid.NewGuid(), $"cursos/{value}-{(image ? "image" : "banner")}{Path.GetExtension(file.FileName)}");
        }

        public bool DeleteFoto(string id, string imageName)
        {
            var path = Path.Combine(_env.WebRootPath, imageName);
            if (!File.Exists(path)) return false;
            File.Delete(path);
            return true;
        }

        private async Task<FotoUploadResult> Save(IFormFile file, Guid id, string name)
        {
            var path = Path.Combine(_env.WebRootPath, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
            {
                await file.CopyToAsync(stream);
            }
            return new FotoUploadResult { Id = id, ImageName = name };
        }
    }
}
