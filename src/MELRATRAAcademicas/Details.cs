/*
 * Fetches one MELRATRAAcademica by IdAcademica, projecting rows through AutoMapper's configuration
 * before wrapping the row in a Result.
 */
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
    public class Details
    {
        public class Query:IRequest<Result<MELRATRAAcademica>>
        {
            public string IdAcademica {get;set;}
        }
        public class Handler : IRequestHandler<Query,Result<MELRATRAAcademica>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;
            public Handler(DataContext content,IMapper mapper)
            {
                _mapper = mapper;
                _content = content;
            }

            public async Task<Result<MELRATRAAcademica>> Handle(Query request, CancellationToken cancellationToken)
            {
                // ProjectTo turns the mapping into part of the SQL query, and FirstOrDefaultAsync
                // yields null when no row matches; that null is still wrapped as Success, so
                // callers must test the returned value rather than rely on success alone.
                return Result<MELRATRAAcademica>.Success(await _content.MELRATRAAcademica
                .ProjectTo<MELRATRAAcademica>(_mapper.ConfigurationProvider)
                .FirstOrDefaultAsync(x=>x.IdAcademica==request.IdAcademica));
            }
        }
    }
}
