/*
 * Removes one of the current user's photos by id. It refuses the main photo, deletes the stored
 * file through the photo accessor, then removes the Foto from the user and the context and saves.
 * A missing user or photo gives null, and each failing step gives its own failure message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.Fotos
{
    public class Delete
    {
        public class Command : IRequest<Result<Unit>>
        {
            public Guid Id {get;set;}
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IFotoAccessor _fotoAccessor;
            private readonly IUserAccessor _userAccessor;

            public Handler(DataContext context, IFotoAccessor fotoAccesor, IUserAccessor userAccessor)
            {
                _context = context;
                _fotoAccessor = fotoAccesor;
                _userAccessor = userAccessor;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                var user = await _context.Users.Include(p => p.Fotos)
                .FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());

                if (user == null) return null;

                // Only the loaded user's photos are searched, so an id that belongs to another
                // user is treated as not found.
                var foto = user.Fotos.FirstOrDefault(x => x.Id == request.Id);

                if(foto == null) return null;

                // To delete the main photo, another photo must first be made main, as SetMain
                // does.
                if(foto.IsMain) return Result<Unit>.Failure("No es posible borrar la foto principal");

                // Storage is deleted before the database, so if the save then fails, the row
                // remains while its file is gone.
                var result = _fotoAccessor.DeleteFoto(user.Id, foto.Url);

                if(!result) return Result<Unit>.Failure("Error al borrar la foto en almacen");

                user.Fotos.Remove(foto);
                _context.Fotos.Remove(foto);

                var res = await _context.SaveChangesAsync() > 0;

                if (res) return Result<Unit>.Success(Unit.Value);

                return Result<Unit>.Failure("Error al borrar foto en API");
            }
        }
    }
}
