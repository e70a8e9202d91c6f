/*
 * Updates an existing account: the command carries the edited entity, the shared account rules
 * validate it, and the handler copies it onto the stored row before saving.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTCuentas
{
    public class Edit
    {
        public Edit()
        {
        }

        public class Command : IRequest<Result<Unit>>
        {

            public Domain.CCTCuenta CCTCuenta { get; set; }
        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x => x.CCTCuenta).SetValidator(new CCTCuentaValidator());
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
                // The key comes from the submitted entity itself, so changing IdCliente or Cuenta
                // locates a different row instead of renaming this one.
                var CCTCuenta = await _context.CCTCuenta.FindAsync(request.CCTCuenta.IdCliente,request.CCTCuenta.Cuenta);

                if (CCTCuenta == null) return null;

                // Mapping onto the tracked instance lets the change tracker see which columns
                // differ; if every value already matches, SaveChangesAsync writes nothing and the
                // handler reports failure.
                _mapper.Map(request.CCTCuenta, CCTCuenta);

                var result = await _context.SaveChangesAsync() > 0;

                if (!result) return Result<Unit>.Failure("Error al actualizar datos de la cuenta");

                return Result<Unit>.Success(Unit.Value);
            }






        }


    }
}
