/*
 * Returns every receipt, with no filter or paging, projected through the AutoMapper configuration.
 */
using Domain;
using MediatR;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Persistence;
using Microsoft.EntityFrameworkCore;
using AutoMapper;
using Application.Core;
using AutoMapper.QueryableExtensions;

namespace Application.CCTRecibos
{
    public class List
    {
        public List()
        {
        }

        public class Query : IRequest<Result<List<CCTRecibo>>> { }

        public class Handler : IRequestHandler<Query, Result<List<CCTRecibo>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<List<CCTRecibo>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // ProjectTo turns the mapping into the database select, and the cancellation token
                // lets an aborted request stop the query. An empty table gives Success with an
                // empty list.
                return Result<List<CCTRecibo>>.Success(await _context.CCTRecibo
                .ProjectTo<CCTRecibo>(_mapper.ConfigurationProvider)
                .ToListAsync(cancellationToken));
            }
        }}
}
