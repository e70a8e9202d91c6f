/*
 * Adds one MELRATRARenglon row through a MediatR command: a FluentValidation validator hands the
 * checks on the row to MELRATRARenglonValidator, and the handler inserts the row and reports
 * success or failure from the saved row count.
 */
using Application.Core;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Application.MELRATRARenglones
{
    public class Create
    {
        public class Command : IRequest<Result<Unit>>
        {
            public MELRATRARenglon MELRATRARenglon { get; set; }
        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x => x.MELRATRARenglon).SetValidator(new MELRATRARenglonValidator());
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
                _context.MELRATRARenglon.Add(request.MELRATRARenglon);

                // SaveChangesAsync returns the number of rows written, so zero means nothing was
                // stored and the command answers with the Failure message. Any exception from the
                // save propagates.
                var result = await _context.SaveChangesAsync() > 0;

                if (!result)
                {
                    return Result<Unit>.Failure("Error al crear el renglon");
                }

                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
