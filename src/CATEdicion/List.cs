/*
 * Returns every course edition, projected through the AutoMapper configuration into CATEdiciones,
 * with no filtering, ordering or paging; an empty table yields a successful empty list.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using Domain; 
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;

namespace Application.CATEdicion
{
    public class List
    {
        public class Query : IRequest<Result<List<CATEdiciones>>> { }
        public class Handler : IRequestHandler<Query, Result<List<CATEdiciones>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;

            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<List<CATEdiciones>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // All rows are loaded into memory at once, and the cancellation token can stop the
                // query.
                var edicioens = await _context.CATEdiciones
                    .ProjectTo<CATEdiciones>(_mapper.ConfigurationProvider)
                    .ToListAsync(cancellationToken);

                return Result<List<CATEdiciones>>.Success(edicioens); 
            }
        }

    }
}
