/*
 * Updates an account type. CommandValidator checks the payload with CCTTiposDeCuentaValidator. The
 * handler loads the stored row by its CodigoTipoCuenta key, maps the incoming values onto it and
 * saves, following the same flow as the receipt Edit.
 */
using Domain;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Persistence;
using AutoMapper;
using Application.Core;

namespace Application.CCTTiposDeCuentas
{
    public class Edit
    {
        public Edit()
        {
        }

        public class Command : IRequest<Result<Unit>>
        {
            public CCTTiposDeCuenta CCTTiposDeCuenta { get; set; }
        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x => x.CCTTiposDeCuenta).SetValidator(new CCTTiposDeCuentaValidator());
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
                // CodigoTipoCuenta is the key passed to FindAsync; an unknown code yields null,
                // not a Failure result.
                var cCTTiposDeCuenta = await _context.CCTTiposDeCuenta.FindAsync(request.CCTTiposDeCuenta.CodigoTipoCuenta);

                if (cCTTiposDeCuenta == null)
                {
                    return null;
                }

                // AutoMapper copies the values onto the tracked entity. When no value changes, the
                // save affects 0 rows and a Failure is returned.
                _mapper.Map(request.CCTTiposDeCuenta, cCTTiposDeCuenta);

                var res = await _context.SaveChangesAsync();

                if (res <= 0)
                {
                    return Result<Unit>.Failure("Error al actualizar datos del tipo de cuenta");
                }

                return Result<Unit>.Success(Unit.Value);
            }
        }

    }
}
