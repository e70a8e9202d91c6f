/*
 * Returns every stored movement with no filter, ordering or paging. The rows are projected through
 * AutoMapper's ProjectTo into CCTMovimiento, so the mapping configuration decides which columns
 * are queried.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTMovimientos
{
    public class List
    {
        public List()
        { }

        public class Query : IRequest<Result<List<CCTMovimiento>>>
        { }

        public class Handler : IRequestHandler<Query, Result<List<CCTMovimiento>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;

            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<List<CCTMovimiento>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // An empty table yields an empty list wrapped in Success; the cancellation token
                // is passed to ToListAsync so the query can be abandoned.
                return Result<List<CCTMovimiento>>.Success(await _context.CCTMovimiento
                    .ProjectTo<CCTMovimiento>(_mapper.ConfigurationProvider).ToListAsync(cancellationToken));
            }
        }
    }
}
