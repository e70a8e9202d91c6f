/*
 * Returns a user's accounts whose SaldoActual is above zero, read without change tracking and
 * wrapped in a Result.
 */
using Application.Core;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTCuentas
{
    public class ListAccountsByUser
    {
        public class Query : IRequest<Result<List<CCTCuenta>>>
        {
            public string AppUserId { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<List<CCTCuenta>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<CCTCuenta>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // AsNoTracking keeps the loaded rows out of the context's change tracker, so edits
                // made to them are not saved. Accounts with zero or negative balance are excluded,
                // and a user who has none gets an empty list.
                var cuentasAppUserId = await _context.CCTCuenta.AsNoTracking().Where(x => x.IdCliente == request.AppUserId).Where(x => x.SaldoActual > 0).ToListAsync();
                if (cuentasAppUserId == null) return Result<List<CCTCuenta>>.Failure("No se encontraron cuentas asociadas al usuario");
                return Result<List<CCTCuenta>>.Success(cuentasAppUserId);
            }
        }
    }
}
