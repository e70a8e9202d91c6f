/*
 * Updates an existing CCTTiposTransXTipoCta. The payload must pass the shared validator. Handler
 * then loads the tracked row using the payload's own two key values, copies the payload onto it
 * with AutoMapper, and saves.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;

namespace Application.CCTTiposTransXTipoCtas
{
    public class Edit
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CCTTiposTransXTipoCta CCTTiposTransXTipoCta { get; set; }
        }
        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x => x.CCTTiposTransXTipoCta).SetValidator(new CCTTiposTransXTipoCtaValidator());
            }
        }
        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }
            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // The keys are read from the payload itself, so only non-key fields can change;
                // altering a key in the payload points the lookup at a different row or at none.
                var CCTTiposTransXTipoCta = await _context.CCTTiposTransXTipoCta.FindAsync(request.CCTTiposTransXTipoCta.CodigoTipoCuenta, request.CCTTiposTransXTipoCta.CodigoTipoTransaccion);
                // When no row has these keys, the handler returns null instead of a Failure.
                if (CCTTiposTransXTipoCta == null) return null;
                // Mapping into the existing instance overwrites the tracked entity's properties in
                // place, and change tracking then detects the update. If every mapped value equals
                // the stored one, SaveChangesAsync writes zero rows and the handler returns
                // Failure.
                _mapper.Map(request.CCTTiposTransXTipoCta, CCTTiposTransXTipoCta);
                var result = await _context.SaveChangesAsync() > 0;
                return !result ? Result<Unit>.Failure("Error al actualizar datos del tipo de cuenta por tipo de transacción") : Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
