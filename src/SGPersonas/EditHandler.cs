using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace Application.SGPersonas
{
    public partial class Edit
    {
        public partial class Handler
        {
            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                var user = await _userManager.FindByNameAsync(_userAccessor.GetUsername());
                // Unknown user or missing SGPersona returns null rather than a Result, and callers
                // must handle that.
                if(user == null){
                    return null;
                }
                var persona = await _context.SGPersona.FindAsync(user.Id);
                if(persona == null){
                    return null;
                }
                // Pins the key to the current user so the mapped data can't point at another
                // person.
                request.SGPersona.AppUserId = user.Id;
                // Hyphens go before the duplicate check, so "1234-5" and "12345" count as the same
                // DPI.
                request.SGPersona.DPI = request.SGPersona.DPI.Replace("-","");
                // Excluding the user's own row lets them resave their current DPI.
                if(await _context.SGPersona.AnyAsync(x=>x.DPI==request.SGPersona.DPI && x.AppUserId!=user.Id)){
                    return Result<Unit>.Failure("Ya existe un registro para el numero de DPI que esta guardando");
                }
                request.SGPersona.Nombres = request.SGPersona.Nombres.ToUpper();
                request.SGPersona.Apellidos = request.SGPersona.Apellidos.ToUpper();
                // Maps after normalizing, so the stored person gets the cleaned DPI and uppercased
                // names.
                _mapper.Map(request.SGPersona,persona);

                // The cleaned DPI becomes the login name.
                user.UserName = persona.DPI;
                user.NormalizedUserName = persona.DPI;

                // Zero changed rows is reported as failure, so resubmitting identical data fails.
                var result = await _context.SaveChangesAsync()>0;
                if(!result){
                    return Result<Unit>.Failure("Error al actualizar datos de la persona");
                }
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
