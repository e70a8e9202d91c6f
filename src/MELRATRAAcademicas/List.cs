/*
 * Returns every MELRATRAAcademica row as a list, projected through AutoMapper's configuration and
 * wrapped in a successful Result.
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

namespace Application.MELRATRAAcademicas
{
    public class List
    {
        public class Query:IRequest<Result<List<MELRATRAAcademica>>>
        {

        }
        public class Handler : IRequestHandler<Query,Result<List<MELRATRAAcademica>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context,IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<List<MELRATRAAcademica>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // ProjectTo builds the select inside the query, with no filter or paging, so the
                // whole table is loaded. An empty table gives Success with an empty list. The
                // cancellation token is passed on to ToListAsync.
                return Result<List<MELRATRAAcademica>>.Success(await _context.MELRATRAAcademica
                .ProjectTo<MELRATRAAcademica>(_mapper.ConfigurationProvider)
                .ToListAsync(cancellationToken));
            }
        }
    }
}
