/*
 * Updates a stored document type in place. CommandValidator applies the shared document-type
 * rules. Handler then loads the existing row using the payload's CodigoTipoDocumento, copies the
 * payload onto it with AutoMapper and saves. The key inside the payload selects the row to change.
 */
using Application.Core;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTTiposDeDocumentos
{
    public class Edit
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CCTTiposDeDocumento CCTTiposDeDocumento { get; set; }
        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x => x.CCTTiposDeDocumento).SetValidator(new CCTTiposDeDocumentoValidator());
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
                // FindAsync returns an instance the context tracks, so property changes the
                // mapping makes to it below are what SaveChangesAsync writes.
                var cCTTiposDeDocumento = await _context.CCTTiposDeDocumento.FindAsync(request.CCTTiposDeDocumento.CodigoTipoDocumento);

                // When no row has that key, the handler returns a null Result, not a failure
                // Result.
                if (cCTTiposDeDocumento == null) return null;

                // Map copies the incoming values onto the existing instance rather than creating a
                // new object, so the tracked entity itself is modified.
                _mapper.Map(request.CCTTiposDeDocumento, cCTTiposDeDocumento);
                // If the copied values equal the stored ones, no change is detected and the count
                // is 0. That case returns the failure message.
                var result = await _context.SaveChangesAsync() > 0;
                if (!result) return Result<Unit>.Failure("Error al actualizar datos del tipo de documento");
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
