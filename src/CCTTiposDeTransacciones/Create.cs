/*
 * Inserts one transaction type through MediatR. CommandValidator checks the payload with the
 * transaction-type rules, which require most fields to be non-empty and Porcentaje and ValorFijo
 * to be non-null. Handler adds the payload to the DataContext and saves it, returning a success or
 * a failure message.
 */
using Application.Core;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTTiposDeTransacciones
{
    public class Create
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CCTTiposDeTransaccion CCTTiposDeTransaccion { get; set; }
        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                // The nested validator runs every field rule on the payload, so a command whose
                // entity has an empty field fails validation.
                RuleFor(x => x.CCTTiposDeTransaccion).SetValidator(new CCTTiposDeTransaccionValidator());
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
                _context.CCTTiposDeTransaccion.Add(request.CCTTiposDeTransaccion);
                // A save that writes 0 rows is reported as a failed insert; any positive count
                // counts as success.
                var result = await _context.SaveChangesAsync() > 0;
                if (!result) return Result<Unit>.Failure("Error al crear datos del tipo de transacción");
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
