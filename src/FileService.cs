/*
 * Stores uploaded files on disk and records each one in the database. Every file is written under
 * the web root, in a folder named by the configured path and entity_type, with a fresh GUID as its
 * name. A FileStorageBlob row is then saved, followed by a CATFile row that ties that blob to the
 * record given by Id and entity_type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application.DTOs;
using Domain;
using Microsoft.AspNetCore.Hosting;
using Persistence;

namespace Application
{
    public class FileService
    {
        private readonly DataContext _context;
        private readonly IWebHostEnvironment _env;
        private readonly string _filePath;
        public FileService(DataContext context, IWebHostEnvironment env, string filePath)
        {
            _context = context;
            _env = env;
            _filePath = filePath;
        }
        public async Task SaveFilesAsync(List<CATConveniosFilesDTO> files, string entity_type, int Id){
            var directoryPath = System.IO.Path.Combine(_env.WebRootPath, _filePath,  entity_type);

            // The folder is created on first use; an empty files list still creates it and saves
            // nothing.
            if (!System.IO.Directory.Exists(directoryPath))
            {
                System.IO.Directory.CreateDirectory(directoryPath);
            }

            foreach (var file in files){
                // A GUID name keeps two uploads with the same client name from overwriting each
                // other; the client's file name itself is not stored.
                Guid fileId = Guid.NewGuid();
                string extension = System.IO.Path.GetExtension(file.File.FileName);
                // A page, an SVG image or a script under the web root would be served to run in the browser: it is kept as a download.
                if (new[] { ".htm", ".html", ".shtml", ".xht", ".xhtml", ".svg", ".svgz", ".xml", ".xsl", ".xslt", ".js", ".mjs" }.Contains(extension.ToLowerInvariant())) extension = ".bin";
                string path = $"{directoryPath}/{fileId}{extension}";

                // FileMode.Create replaces any file already at that path; the stream stays open
                // until the end of this loop pass.
                using var fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create);
                await file.File.CopyToAsync(fileStream);

                FileStorageBlob fileTemp = new FileStorageBlob(){
                    FileName = $"{fileId}{extension}",
                    FileLength = file.File.Length,
                    ContentType = file.File.ContentType,
                    DescriptionFile = file.Description,
                    CreatedAt = DateTime.Now,
                    UpdatedAt = DateTime.Now,
                    };

                await _context.FileStorageBlobs.AddAsync(fileTemp);
                // This save must come first: it fills in fileTemp.Id, which the CATFile row below
                // points to.
                await _context.SaveChangesAsync();
                CATFile fileEntity = new CATFile(){
                    RecordId = Id,
                    RecordType = entity_type,
                    FileStorageBlob = fileTemp.Id,
                };
                await _context.CATFiles.AddAsync(fileEntity);
                await _context.SaveChangesAsync();
            }
        }
    }
}
