/*
 * Returns all account types, unfiltered, projected through AutoMapper onto CCTTiposDeCuenta.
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

namespace Application.CCTTiposDeCuentas
{
    public class List
    {
        public List()
        {
        }

        public class Query : IRequest<Result<List<CCTTiposDeCuenta>>> { }

        public class Handler : IRequestHandler<Query, Result<List<CCTTiposDeCuenta>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<List<CCTTiposDeCuenta>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The projection runs inside the database query, and the token lets a cancelled
                // request stop it. No rows gives Success with an empty list.
                return Result<List<CCTTiposDeCuenta>>.Success(await _context.CCTTiposDeCuenta
                .ProjectTo<CCTTiposDeCuenta>(_mapper.ConfigurationProvider)
                .ToListAsync(cancellationToken));
            }
        }}
}
