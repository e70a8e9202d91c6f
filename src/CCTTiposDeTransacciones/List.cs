/*
 * Returns all transaction types as a list. The rows are read through AutoMapper's ProjectTo, so
 * the query selects the members defined in the mapping configuration.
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

namespace Application.CCTTiposDeTransacciones
{
    public class List
    {
        public class Query : IRequest<Result<List<CCTTiposDeTransaccion>>> { }
        public class Handler : IRequestHandler<Query, Result<List<CCTTiposDeTransaccion>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<List<CCTTiposDeTransaccion>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // No filter or ordering is applied, and an empty table yields a successful empty
                // list. The cancellation token reaches ToListAsync, so cancellation stops the
                // database read.
                return Result<List<CCTTiposDeTransaccion>>.Success(await _context.CCTTiposDeTransaccion.ProjectTo<CCTTiposDeTransaccion>(_mapper.ConfigurationProvider).ToListAsync(cancellationToken));
            }
        }
    }
}
