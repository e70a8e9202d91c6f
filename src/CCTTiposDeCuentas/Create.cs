/*
 * Inserts one account type through MediatR. Command carries the entity, and CommandValidator
 * applies the shared account-type field rules to it. Handler adds the entity to the DataContext
 * and saves it. The outcome is a Result<Unit>: either a success holding Unit.Value or a failure
 * with a message when nothing was written.
 */
using Application.Core;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTTiposDeCuentas
{
    public class Create
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CCTTiposDeCuenta CCTTiposDeCuenta { get; set; }
        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                // The entity rules are nested under the command, so a payload with an empty field
                // fails the command's validation.
                RuleFor(x => x.CCTTiposDeCuenta).SetValidator(new CCTTiposDeCuentaValidator());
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
                _context.CCTTiposDeCuenta.Add(request.CCTTiposDeCuenta);
                // SaveChangesAsync returns the number of rows written. A count of 0 means the
                // insert did not reach the database and is reported as a failure.
                var result = await _context.SaveChangesAsync() > 0;
                if (!result) return Result<Unit>.Failure("Error al crear datos del tipo de cuenta");
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
