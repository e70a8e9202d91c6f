/*
 * Uploads a file for the user named by the user accessor. It loads that user with their photos,
 * stores the file through the photo accessor, saves a Foto built from the returned id and name,
 * and marks it main if no photo was main. A missing user or file yields null, and a save that
 * writes no rows yields a failure Result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.Fotos
{
    public class Add
    {

        public class Command : IRequest<Result<Foto>>
        {
            public IFormFile File { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<Foto>>
        {
            private readonly DataContext _context;
            private readonly IFotoAccessor _fotoAccessor;
            private readonly IUserAccessor _userAccessor;
            public Handler(DataContext context, IFotoAccessor fotoAccessor, IUserAccessor userAccessor)
            {
                _context = context;
                _fotoAccessor = fotoAccessor;
                _userAccessor = userAccessor;
            }

            public async Task<Result<Foto>> Handle(Command request, CancellationToken cancellationToken)
            {
                var user = await _context.Users.Include(p => p.Fotos)
                .FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());

                // This returns null, not a failure Result, so callers must treat null as the
                // not-found case.
                if (user == null) return null;

                if(request.File == null ) return null;

                // The file is stored before any database change, and if SaveChangesAsync later
                // fails, the stored file is not removed here.
                var photoUploadResult = await _fotoAccessor.AddFoto(request.File, user.Id);

                var foto = new Foto
                {
                    Id = photoUploadResult.Id,
                    Url = photoUploadResult.ImageName,
                    AppUserId = user.Id
                };

                // For example, a user whose photos are all non-main gets this one as main, while a
                // user who already has a main photo adds it as non-main.
                var isFotoMain = user.Fotos.Any(x => x.IsMain);
                if(isFotoMain != true)
                    foto.IsMain = true;
                
                _context.Fotos.Add(foto);
                user.Fotos.Add(foto);
             
                var result = await _context.SaveChangesAsync() > 0;

                if (result) return Result<Foto>.Success(foto);
                return Result<Foto>.Failure("Error al agregar foto");

            }
        }
    }
}
