/*
 * Returns every CATSolicitudConvenio row as one list, newest CreatedAt first: a MediatR query's
 * handler reads the whole table and wraps it in a successful Result.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Persistence;
using Application.Core;
using Microsoft.EntityFrameworkCore;
using Domain;
using System.Linq;
using System;
using Application.DTOs;

namespace Application
{
    public class ListEnquiries
    {
        public class Query : IRequest<Result<List<CATSolicitudConvenio>>>
        {
            public int Page { get; set; }
            public int Size { get; set; }
        }

        public class Handler: IRequestHandler<Query, Result<List<CATSolicitudConvenio>>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<CATSolicitudConvenio>>> Handle(Query request,
                CancellationToken cancellationToken)
            {
                // The whole table is loaded in one query. Ties on CreatedAt come back in whatever
                // order the database gives, and an empty table yields an empty list that still
                // counts as success.
                var list = await _context.CATSolicitudConvenios
                    .OrderByDescending(o => o.CreatedAt)
                    .ToListAsync();
                return Result<List<CATSolicitudConvenio>>.Success(list);
            }
        }
    }
}
