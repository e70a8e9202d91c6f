/*
 * Lists every exoneration, eagerly loading each one's CATEdiciones and that edition's CATCursos
 * through Include, with no filter, ordering or paging applied.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using Domain;
using MediatR;
using AutoMapper.QueryableExtensions;
using Persistence;
using Microsoft.EntityFrameworkCore;

namespace Application.CCTExoneracion
{
    public class List
    {
        public List()
        {
        }

        public class Query : IRequest<Result<List<CCTExoneraciones>>>
        {

        }


        public class Handler : IRequestHandler<Query, Result<List<CCTExoneraciones>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;

            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<List<CCTExoneraciones>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The Include path loads both levels in the same query, so the entities arrive
                // with the edition and course already populated; an empty table yields an empty
                // successful list.
                var response = await _context.CCTExoneraciones.Include(x => x.CATEdiciones.CATCursos).ToListAsync();
                return Result<List<CCTExoneraciones>>.Success(response);


            }








        }


    }
}
