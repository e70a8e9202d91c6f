/*
 * Handles a MediatR command that inserts one automatic operation. Its nested validator first
 * checks the payload with the shared entity rules. The handler then stamps the current user's id
 * and the local time as registration fields, adds the entity and saves. It returns a failure
 * result when the save writes no row.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTOperacionAutomaticas
{
    public class Create
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CCTOperacionAutomatica CCTOperacionAutomatica { get; set; }            
        }
        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                // Delegates to the shared entity validator, so Create and Edit check the same
                // field rules.
                RuleFor(x => x.CCTOperacionAutomatica).SetValidator(new CCTOperacionAutomaticaValidator());
            }
        }
        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _userAccessor = userAccessor;
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // Finds the user record whose UserName equals the caller's name, so that record's
                // Id can be stored as the creator.
                var creadoPor = await _context.Users.FirstOrDefaultAsync(x=>x.UserName == _userAccessor.GetUsername());
                request.CCTOperacionAutomatica.UsuarioRegistro = creadoPor.Id;
                request.CCTOperacionAutomatica.FechaRegistro = DateTime.Now;

                _context.CCTOperacionAutomatica.Add(request.CCTOperacionAutomatica);

                // SaveChangesAsync returns the number of rows written, so zero means nothing was
                // inserted and leads to the failure result below.
                var resultado = await _context.SaveChangesAsync() > 0;

                if (!resultado)
                    return Result<Unit>.Failure("Error al crear datos de la operación automática");

                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
