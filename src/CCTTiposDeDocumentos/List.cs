/*
 * Returns every document type as a list. The rows are read through AutoMapper's ProjectTo, so the
 * query selects the members the mapping configuration defines.
 */
using Application.Core;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTTiposDeDocumentos
{
    public class List
    {
        public class Query : IRequest<Result<List<CCTTiposDeDocumento>>> { }
        public class Handler : IRequestHandler<Query, Result<List<CCTTiposDeDocumento>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<List<CCTTiposDeDocumento>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // No filter or ordering is applied, and an empty table gives a successful empty
                // list. The cancellation token is passed to ToListAsync, so a cancelled request
                // stops the read.
                return Result<List<CCTTiposDeDocumento>>.Success(await _context.CCTTiposDeDocumento.ProjectTo<CCTTiposDeDocumento>(_mapper.ConfigurationProvider).ToListAsync(cancellationToken));
            }
        }
    }
}
