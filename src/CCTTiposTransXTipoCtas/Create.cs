/*
 * A MediatR command that inserts one CCTTiposTransXTipoCta row. CommandValidator reuses the shared
 * entity rules for the payload. Handler adds the entity to the DataContext and saves, and returns
 * a Failure Result when nothing was written.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;
namespace Application.CCTTiposTransXTipoCtas
{
    public class Create
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CCTTiposTransXTipoCta CCTTiposTransXTipoCta { get; set; }
        }
        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                // SetValidator hands the nested entity to CCTTiposTransXTipoCtaValidator, so any
                // key errors it reports are attached to this command's property.
                RuleFor(x => x.CCTTiposTransXTipoCta).SetValidator(new CCTTiposTransXTipoCtaValidator());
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
                _context.CCTTiposTransXTipoCta.Add(request.CCTTiposTransXTipoCta);
                // SaveChangesAsync returns the number of rows written. A count of zero gives the
                // Spanish failure message, and one or more gives Success.
                var result = await _context.SaveChangesAsync() > 0;
                return !result ? Result<Unit>.Failure("Error al crear datos del tipo de cuenta por tipo de transacción") : Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
