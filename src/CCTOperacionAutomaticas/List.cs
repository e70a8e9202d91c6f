/*
 * Returns every automatic operation in the table as a success result, with no filter or paging.
 * Each row is projected through the AutoMapper configuration into the entity type.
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

namespace Application.CCTOperacionAutomaticas
{
    public class List
    {
        public class Query : IRequest<Result<List<CCTOperacionAutomatica>>> { }

        public class Handler : IRequestHandler<Query, Result<List<CCTOperacionAutomatica>>>
        {
            private readonly DataContext _context;

            private readonly IMapper _mapper;

            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<List<CCTOperacionAutomatica>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The cancellation token reaches ToListAsync, so a cancelled request stops the
                // query. An empty table yields success with an empty list.
                return Result<List<CCTOperacionAutomatica>>.Success(await _context
                    .CCTOperacionAutomatica
                    .ProjectTo<CCTOperacionAutomatica>(_mapper.ConfigurationProvider)
                    .ToListAsync(cancellationToken));
            }
        }
    } 
}
