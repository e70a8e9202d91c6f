/*
 * Updates a stored transaction type in place. CommandValidator applies the transaction-type field
 * rules. Handler then loads the existing row by the key in the payload, overwrites it with the
 * payload's values through AutoMapper, and saves. The key carried inside the payload decides which
 * row is changed.
 */
using Application.Core;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTTiposDeTransacciones
{
    public class Edit
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CCTTiposDeTransaccion CCTTiposDeTransaccion { get; set; }
        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x => x.CCTTiposDeTransaccion).SetValidator(new CCTTiposDeTransaccionValidator());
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
                // FindAsync yields an entity the context tracks, so the values the mapping writes
                // onto it below become the UPDATE that SaveChangesAsync sends.
                var cCTTiposDeTransaccion = await _context.CCTTiposDeTransaccion.FindAsync(request.CCTTiposDeTransaccion.CodigoTipoTransaccion);

                // A key with no stored row ends the call with a null Result, not a failure Result.
                if (cCTTiposDeTransaccion == null) return null;

                // Map writes onto the existing instance instead of producing a new one, so the
                // change tracker sees the modified properties.
                _mapper.Map(request.CCTTiposDeTransaccion, cCTTiposDeTransaccion);
                // When every copied value already matches the stored row, nothing is written and
                // the count is 0. That case is reported with the failure message.
                var result = await _context.SaveChangesAsync() > 0;
                if (!result) return Result<Unit>.Failure("Error al actualizar datos del tipo de transcción");
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
