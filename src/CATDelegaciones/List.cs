/*
 * Returns every row of the Delegaciones table, with no filter or paging, wrapped in a successful
 * Result.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using Application.Core;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain;

namespace Application.CATDelegaciones
{
    public class List
    {
        public class Query : IRequest<Result<List<CATDelegacion>>> { }

        public class Handler : IRequestHandler<Query, Result<List<CATDelegacion>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }
            public async Task<Result<List<CATDelegacion>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // There is no failure path here: an empty table still yields success with an empty
                // list, and each call reloads the whole table.
                return Result<List<CATDelegacion>>.Success(await _context.Delegaciones.ToListAsync());
            }
        }
    }
}
