/*
 * Updates an existing automatic operation. The command carries a full entity, which the shared
 * validator checks. The handler loads the stored row by the payload's four key parts, copies the
 * incoming values onto it with AutoMapper and saves the tracked change. A missing row returns
 * null, and a save that writes nothing returns a failure.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;

namespace Application.CCTOperacionAutomaticas
{
    public class Edit
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CCTOperacionAutomatica CCTOperacionAutomatica { get; set; }
        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {                
                RuleFor(x => x.CCTOperacionAutomatica).SetValidator(new CCTOperacionAutomaticaValidator());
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
                // The key parts come from the payload itself, so they select the row to update and
                // do not identify a different one to change.
                var dato = await _context.CCTOperacionAutomatica.FindAsync(request.CCTOperacionAutomatica.IdCliente, request.CCTOperacionAutomatica.Cuenta, request.CCTOperacionAutomatica.CodigoTipoTransaccion, request.CCTOperacionAutomatica.PeriodoInicial);

                //si no existe la operación regresa sin hacer nada
                if (dato == null) 
                {
                    return null;
                }

                // Mapping onto the loaded instance, rather than attaching the payload, lets the
                // change tracker see which properties differ from the stored values.
                _mapper.Map(request.CCTOperacionAutomatica, dato);

                // If every incoming value equals the stored one, no property is modified and zero
                // rows are written. That case returns the failure message below.
                var resultado = await _context.SaveChangesAsync() > 0;

                if (!resultado)
                    return Result<Unit>.Failure("Error al actualizar datos de la operación automática");

                return Result<Unit>.Success(Unit.Value);                
            }
        }
    } 
}
