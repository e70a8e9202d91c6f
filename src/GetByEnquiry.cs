/*
 * Handles a MediatR query for the CATCoti row in Cotizaciones whose Convenio, not its own Id,
 * equals IdEnquiry.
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
    public class GetByEnquiry
    {
        public GetByEnquiry(){}
        public class Query : IRequest<Result<CATCoti>>{
            public int IdEnquiry {get; set;}
        }

        public class Handler : IRequestHandler<Query, Result<CATCoti>>
        {
            public readonly DataContext _db;
            public Handler(DataContext context){
                _db = context;
            }

            public async Task<Result<CATCoti>> Handle(Query request, CancellationToken cancellationToken)
            {
                // SingleOrDefaultAsync yields null when no row matches, and that null is still
                // passed to Success; it throws when more than one row has that Convenio.
                return Result<CATCoti>.Success(await _db.Cotizaciones
                .Where(w => w.Convenio == request.IdEnquiry)
                .SingleOrDefaultAsync());
            }
        }
    }
}
