/*
 * Returns every CCTCuenta row, with no filter, wrapped in a successful Result. It projects through
 * AutoMapper's CCTCuenta map so the query selects only the mapped members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTCuentas
{
    public class List
    {
        public class Query : IRequest<Result<List<CCTCuenta>>> {}

        public class Handler : IRequestHandler<Query, Result<List<CCTCuenta>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<List<CCTCuenta>>> Handle(Query request, System.Threading.CancellationToken cancellationToken)
            {
                // ProjectTo turns the configured map into a Select expression that the database
                // runs, and ToListAsync receives the cancellation token. The result is always
                // Success, even when the list is empty.
                return Result<List<CCTCuenta>>.Success(await _context.CCTCuenta
                .ProjectTo<CCTCuenta>(_mapper.ConfigurationProvider)
                .ToListAsync(cancellationToken));
            }
        }
    }
}
