/*
 * Deletes an Identity role by its Id. It reports failure when no such role exists or when saving
 * changed no rows.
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
    public class Delete
    {
        public class Command : IRequest<Response<Unit>>
        {
            public string Id { get; set; }
        }


        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context) => _context = context;

            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // FindAsync looks up the primary key and can return a tracked entity without
                // querying the database.
                IdentityRole role = await _context.Roles.FindAsync(request.Id);

                if (role == null)
                {
                    return Response<Unit>.Fail(new Unit(), "Rol no encontrado");
                }
                _context.Remove(role);

                // A row count of zero means nothing was deleted, which is reported as a failure.
                var success = await _context.SaveChangesAsync() > 0;

                if (!success)
                {
                    return Response<Unit>.Fail(new Unit(), "Fallo al eliminar el registro");
                }

                return Response<Unit>.Ok(new Unit(),"Registro eliminado correctamente");
            }
        }
    }
}
