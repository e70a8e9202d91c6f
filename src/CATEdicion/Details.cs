/*
 * Fetches one course edition by Id, projecting the table through the AutoMapper configuration into
 * the same CATEdiciones type.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Persistence;
using Application.Core;
using Microsoft.EntityFrameworkCore;
using Domain;

namespace Application.CATEdicion
{
    public class Details
    {
        public class Query : IRequest<Result<CATEdiciones>>
        {
            public int Id { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<CATEdiciones>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;
            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;
                
            }
            public async Task<Result<CATEdiciones>> Handle(Query request, CancellationToken cancellationToken)
            {
               // FirstOrDefaultAsync yields null when no row matches, and Success wraps that null,
               // so a missing edition still comes back as a success.
               var cuenta = await _content.CATEdiciones
                    .ProjectTo<CATEdiciones>(_mapper.ConfigurationProvider)
                    .FirstOrDefaultAsync(x=>x.Id == request.Id); 

                return Result<CATEdiciones>.Success(cuenta);
            }
        }
    }
}
