/*
 * Adds a new account through MediatR: the command carries the full entity, CommandValidator runs
 * the shared account rules on it, and the handler inserts it and saves.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using FluentValidation;
using MediatR;
using Persistence;

namespace Application.CCTCuentas
{
    public class Create
    {
        public Create()
        {
        }

        public class Command : IRequest<Result<Unit>>
        {
            public Domain.CCTCuenta CCTCuenta { get; set; }

        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                // Reuses the account rules so that creating and editing enforce the same fields.
                RuleFor(x => x.CCTCuenta).SetValidator(new CCTCuentaValidator());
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
                _context.CCTCuenta.Add(request.CCTCuenta);


                // SaveChangesAsync returns the count of rows written; zero means nothing was
                // stored, and that becomes a failure Result.
                var result = await _context.SaveChangesAsync() > 0;

                if (!result) return Result<Unit>.Failure("Error al crear datos de la cuenta");

                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
