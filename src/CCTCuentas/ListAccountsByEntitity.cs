/*
 * Lists a client's accounts that still carry a positive current balance, optionally narrowed to
 * one account number. The IQueryable is built in steps, so both filters run in a single database
 * query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTCuentas
{
    public class ListAccountsByEntitity
    {
        public class Query : IRequest<Result<List<CCTCuenta>>> 
        {
            public string Id { get; set; }
            public string Account { get; set; }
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
                IQueryable<CCTCuenta> cuentas = _context.CCTCuenta
                    .Where(x => x.IdCliente == request.Id && x.SaldoActual > 0);

                // A null or empty Account skips this filter, so the query returns all
                // positive-balance accounts of the client. For example, Id "A" with Account null
                // gives every account of "A" whose SaldoActual is above 0.
                if (!string.IsNullOrEmpty(request.Account))
                {
                    cuentas = cuentas.Where(x => x.Cuenta == request.Account);
                }

                var ListResult = await cuentas.ToListAsync(cancellationToken);

                return Result<List<CCTCuenta>>.Success(
                    ListResult
                );
            }
        }
    }
}
