/*
 * Renames an existing Identity role. Name and NormalizedName are updated together, so lookups by
 * the normalized name find the new name.
 */
using Application.Core;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Persistence;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Roles
{
    public class Edit
    {
        public class Command : IRequest<Result<Unit>>
        {
            public string IdRole { get; set; }
            public string NameRole { get; set; }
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

                IdentityRole role = await _context.Roles.FindAsync(request.IdRole);
                if (role == null) return Result<Unit>.Failure("Rol no encontrado");
                role.Name = request.NameRole;
                // Identity searches roles by NormalizedName; leaving it at the old value would
                // make the role unreachable under its new name.
                role.NormalizedName = request.NameRole.ToUpperInvariant();

                await _context.SaveChangesAsync();

                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
