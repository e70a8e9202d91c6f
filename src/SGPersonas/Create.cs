/*
 * Registers an SGPersona for the account whose user name IUserAccessor returns. The DPI is
 * stripped of dashes and checked for duplicates, and the referenced delegation must exist. Names
 * are upper-cased, and the account's UserName is replaced by the DPI. The new row and the account
 * change are written in one SaveChangesAsync call.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.SGPersonas
{
    public class Create
    {
        public class Command: IRequest<Result<Unit>>
        {
            public SGPersona SGPersona  {get;set;}
        }
        public class CommandValidator:AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x=>x.SGPersona).SetValidator(new PersonaValidator());
            }
        }
        public class Handler : IRequestHandler<Command,Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            public Handler(DataContext context,IUserAccessor userAccessor)
            {
                _userAccessor = userAccessor;
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                var user = await _context.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());
                // The duplicate check compares against the DPI with dashes removed, matching the
                // form saved below; for example 1234-56789-0101 becomes 1234567890101.
                var personas = await _context.SGPersona.Where(x=>x.DPI==request.SGPersona.DPI.Replace("-","")).FirstOrDefaultAsync();
                var delegacion = await _context.Delegaciones
                                .Where(w => w.Id == request.SGPersona.CATDelegacionId)
                                .FirstOrDefaultAsync();
                // A missing delegation stops the command with a Failure before the account or the
                // new record is touched.
                if(delegacion==null){
                    return Result<Unit>.Failure("Delegacion no encontrada");
                }
                request.SGPersona.CATDelegacionId = delegacion.Id;
                request.SGPersona.DPI = request.SGPersona.DPI.Replace("-","");
                if(personas!=null){
                    return Result<Unit>.Failure("Ya existe un registro para el numero de DPI que esta guardando");
                }
                request.SGPersona.AppUserId = user.Id;
                // FindAsync returns the AppUser instance already tracked from the query above, so
                // the rename below is saved together with the new SGPersona.
                var uservalid = await _context.Users.FindAsync(user.Id);
                if(uservalid==null){
                    return Result<Unit>.Failure("Usuario no encontrado");
                }
 
                // UserName and NormalizedUserName both take the stripped DPI, so later lookups of
                // this account by user name must use that DPI.
                uservalid.UserName = request.SGPersona.DPI;
                uservalid.NormalizedUserName = request.SGPersona.DPI;  
                // ToUpper uses the current culture, so for example "ana" is stored as "ANA".
                request.SGPersona.Nombres = request.SGPersona.Nombres.ToUpper();
                request.SGPersona.Apellidos = request.SGPersona.Apellidos.ToUpper();  

                _context.SGPersona.Add(request.SGPersona);
                // One SaveChangesAsync writes both the new SGPersona and the changed AppUser, so
                // the count is above 0 whenever either is saved.
                var result = await _context.SaveChangesAsync()>0;

                if(!result){
                    return Result<Unit>.Failure("Error al crear datos de la persona");
                }
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
