/*
 * Returns the transaction types whose Operacion equals the string "1". The rows are read straight
 * from the DbSet as entities, without the ProjectTo step used by List.
 */
using Application.Core;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTTiposDeTransacciones
{
    public class IncrementOperations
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
                // The filter runs in the database query. When no row has that Operacion value, the
                // result is a successful empty list.
                return Result<List<CCTTiposDeTransaccion>>.Success(await _context.CCTTiposDeTransaccion.Where(x => x.Operacion == "1").ToListAsync());
            }
        }
    }
}
