/*
 * Validates and stores a new training module. MediatR passes a Command holding a CATModulos
 * entity. CommandValidator applies CATModulosValidator to that entity for its own rules, and the
 * Handler adds it to the DataContext, saves, and returns a Result.
 */
using Application.Core;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CATModulo
{
    public class CATModulosValidator : AbstractValidator<Domain.CATModulos>
    {
        public CATModulosValidator()
        {
            RuleFor(x => x.Tema).NotEmpty();
            RuleFor(x => x.Modulo).NotEmpty();
            // NotEmpty rejects null, empty and default values, so an unset course id fails here
            // just as a blank Tema or Modulo does.
            RuleFor(x => x.CATCursosId).NotEmpty();
        }
    }
    public class Create
    {
        public class Command : IRequest<Result<Unit>>
        {
            public Domain.CATModulos CATModulos { get; set; }
        }
        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x => x.CATModulos).SetValidator(new CATModulosValidator());
            }
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                _context.CATModulos.Add(request.CATModulos);
                // SaveChangesAsync returns the number of rows written, so zero means nothing was
                // stored and becomes a Failure with the Spanish message.
                var result = await _context.SaveChangesAsync() > 0;

                if (!result) return Result<Unit>.Failure("Error al crear el modulo");

                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
