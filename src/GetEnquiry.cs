/*
 * Handles a MediatR query that loads one CATSolicitudConvenio by its Id and wraps it in a
 * successful Result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application
{
    public class GetEnquiry
    {
        public GetEnquiry(){}
        public class Query : IRequest<Result<CATSolicitudConvenio>>{
            public int Id {get; set;}
        }

        public class Handler : IRequestHandler<Query, Result<CATSolicitudConvenio>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context){
                _context = context;
            }

            public async Task<Result<CATSolicitudConvenio>> Handle(Query request, CancellationToken cancellationToken)
            {
                // FirstOrDefaultAsync does not throw on duplicates; with no row of that Id the
                // Result is still Success, carrying null, so a missing record is not reported as a
                // failure.
                return Result<CATSolicitudConvenio>.Success(await _context.CATSolicitudConvenios
                .Where(w => w.Id == request.Id)
                .FirstOrDefaultAsync());
            }
        }
    }
}
