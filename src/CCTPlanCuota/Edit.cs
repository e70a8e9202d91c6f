/*
 * Applies an edited payment-plan DTO to the stored row and reports the outcome as a Result. It
 * returns null when no row has the DTO's Id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using AutoMapper;
using MediatR;
using Persistence;

namespace Application.CCTPlanCuota
{
    public class Edit
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CCTPlanCuotasDto CCTPlanCuotas { get; set; }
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
            /// <summary>
            /// Looks up the plan by its Id, then copies the DTO onto
            /// the tracked entity.
            /// </summary>
            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // FindAsync checks entities the context already tracks before it queries the
                // database.
                var curso = await _context.CCTPlanCuotas.FindAsync(request.CCTPlanCuotas.Id);
                if (curso == null) return null;

                // Mapping into an existing instance changes it in place, so change tracking sees
                // the modified properties; which fields are copied depends on the mapping profile.
                _mapper.Map(request.CCTPlanCuotas, curso);
                // If the DTO matches the stored values, no rows change and this reports failure.
                var result = await _context.SaveChangesAsync() > 0;
                if(!result) return Result<Unit>.Failure("Error al actualizar el plan de cuotas");
                return Result<Unit>.Success(Unit.Value);
            }

        }
    }
}
