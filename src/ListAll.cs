/*
 * Handles a MediatR query that returns every CATCoti row, newest CreatedAt first, with no filter
 * and no paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application
{
    public class ListAll
    {
        public class Query : IRequest<Result<IEnumerable<CATCoti>>>{}

        public class Handler : IRequestHandler<Query, Result<IEnumerable<CATCoti>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context){
                _context = context;
            }

            public async Task<Result<IEnumerable<CATCoti>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // ToListAsync loads the whole table in one go, so the result grows with it; an
                // empty table gives Success with an empty list.
                return Result<IEnumerable<CATCoti>>.Success(await _context.Cotizaciones.OrderByDescending(o=>o.CreatedAt).ToListAsync());
            }
        }

    }
}
