/*
 * Makes one of the current user's photos the main one. It loads the user with their photos, clears
 * IsMain on the photo that had it, sets IsMain on the chosen photo, then saves. A missing user or
 * photo gives null.
 */
using System;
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
    public class SetMain
    {
        public class Command : IRequest<Result<Unit>>
        {
            public Guid Id {get;set;}
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;            
            private readonly IUserAccessor _userAccessor;

            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _context = context;
                _userAccessor = userAccessor;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                var user = await _context.Users.Include(p => p.Fotos)
                .FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());

                if (user == null) return null;

                var foto = user.Fotos.FirstOrDefault(x => x.Id == request.Id);

                if(foto == null) return null;

                // Only the first main photo found is cleared, which relies on Add and this handler
                // keeping at most one main photo.
                var currentMain = user.Fotos.FirstOrDefault(x => x.IsMain);

                if(currentMain != null) currentMain.IsMain = false;

                foto.IsMain = true;

                // For example, choosing the photo that is already main clears and then resets the
                // same flag, so no change may be tracked, SaveChangesAsync returns 0 and the call
                // reports failure.
                var res = await _context.SaveChangesAsync() > 0;

                if (res) return Result<Unit>.Success(Unit.Value);

                return Result<Unit>.Failure("Error al asignar imagen principal");

            }
        }
    }
}
