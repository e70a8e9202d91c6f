/*
 * Returns every CCTTiposTransXTipoCta row, projected through AutoMapper's configuration into the
 * same entity type. No filtering, ordering or paging is applied.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTTiposTransXTipoCtas
{
    public class List
    {
        public class Query : IRequest<Result<List<CCTTiposTransXTipoCta>>>
        {

        }
        public class Handler : IRequestHandler<Query, Result<List<CCTTiposTransXTipoCta>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }
            public async Task<Result<List<CCTTiposTransXTipoCta>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // ProjectTo builds the SELECT from the mapping, so the query runs in the database.
                // The cancellation token is passed to ToListAsync, and an empty table yields
                // Success with an empty list.
                return Result<List<CCTTiposTransXTipoCta>>.Success(await _context.CCTTiposTransXTipoCta
                    .ProjectTo<CCTTiposTransXTipoCta>(_mapper.ConfigurationProvider)
                    .ToListAsync(cancellationToken));
            }
        }
    }
}
