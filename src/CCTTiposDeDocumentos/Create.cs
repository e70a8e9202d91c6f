/*
 * Inserts one document type through MediatR. Command carries the entity, and CommandValidator
 * applies the shared document-type rules to it. Handler adds the entity to the DataContext and
 * saves it. The result is a success holding Unit.Value, or a failure message when the save writes
 * no rows.
 */
using Application.Core;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTTiposDeDocumentos
{
    public class Create
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CCTTiposDeDocumento CCTTiposDeDocumento { get; set; }
        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                // The shared entity validator is attached to the payload property, so an empty
                // code or name fails the command.
                RuleFor(x => x.CCTTiposDeDocumento).SetValidator(new CCTTiposDeDocumentoValidator());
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
                _context.CCTTiposDeDocumento.Add(request.CCTTiposDeDocumento);
                // SaveChangesAsync reports how many rows were written. A count of 0 is treated as
                // a failed insert.
                var result = await _context.SaveChangesAsync() > 0;
                if (!result) return Result<Unit>.Failure("Error al crear datos del tipo de documento");
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
