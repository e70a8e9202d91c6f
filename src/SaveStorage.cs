/*
 * Stores the uploaded files of a StorageContent through a MediatR command. The handler passes the
 * files, their content type and the record id to a FileService. It builds that service over the
 * data context, the web host environment and a fixed relative folder, then answers with a success
 * message.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Persistence;
using Microsoft.Extensions.Options;
using Application.Interfaces;

namespace Application
{
    public class SaveStorage
    {
        public class Command : IRequest<Response<Unit>>
        {
            public StorageContent StorageContent {get; set;}    
        }

        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly IMapper _mapper;
            private readonly IWebHostEnvironment _env;
            private readonly string _filePath;

            public Handler(
                DataContext context, 
                IUserAccessor userAccessor, 
                IMapper mapper, 
                IWebHostEnvironment env, 
                IOptions<FileSettings> config
            ) {
                _context = context;
                _userAccessor = userAccessor;
                _mapper = mapper;
                _env = env;
                // The folder is the literal relative path staticfiles/files/, passed to each
                // FileService this handler creates.
                _filePath = "staticfiles/files/";
            }
             public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // A null or empty file list skips the service entirely. The success response below
                // is returned in both cases, so a request with no files gets the same success
                // message.
                if (request.StorageContent.Files != null && request.StorageContent.Files.Count() > 0)
                {
                    var fileService = new FileService(_context, _env, _filePath);
                    await fileService.SaveFilesAsync(request.StorageContent.Files, request.StorageContent.ContentType, request.StorageContent.Id);                
                }
                
                return Response<Unit>.Ok(Unit.Value, "Se creo la solicitud correctamente.");
            }
        }
    }
}
