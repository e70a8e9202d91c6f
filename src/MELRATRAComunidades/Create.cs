/*
 * Inserts a new MELRATRAComunidad row through MediatR. Command carries the entity and
 * CommandValidator checks it with MELRATRAComunidadValidator. Handler then adds the entity to the
 * DataContext, saves, and returns either Success or a failure message.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;

namespace Application.MELRATRAComunidades
{
    public class Create
    {
        public class Command: IRequest<Result<Unit>>
        {
            public MELRATRAComunidad MELRATRAComunidad {get;set;}
        }
        public class CommandValidator:AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x=>x.MELRATRAComunidad).SetValidator(new MELRATRAComunidadValidator());
            }
        }
        public class Handler : IRequestHandler<Command,Result<Unit>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // Add only marks the entity for insertion; nothing reaches the database until
                // SaveChangesAsync below.
                _context.MELRATRAComunidad.Add(request.MELRATRAComunidad);
                // SaveChangesAsync returns the number of rows written, so 0 means nothing was
                // inserted; database errors come back as exceptions, not as 0.
                var result = await _context.SaveChangesAsync()>0;

                if(!result){
                    return Result<Unit>.Failure("Error al crear la comunidad");
                }
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
