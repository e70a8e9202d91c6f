/*
 * Fetches one module by Id, projecting the table through the AutoMapper configuration into the
 * same CATModulos type.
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

namespace Application.CATModulo
{
    public class Details
    {
        public class Query : IRequest<Result<CATModulos>>
        {
            public int Id { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<CATModulos>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;
            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;

            }
            public async Task<Result<CATModulos>> Handle(Query request, CancellationToken cancellationToken)
            {
                // FirstOrDefaultAsync yields null when no row matches, and Success wraps that
                // null, so a missing module is still a success.
                var modulo = await _content.CATModulos
                    .ProjectTo<CATModulos>(_mapper.ConfigurationProvider)
                    .FirstOrDefaultAsync(x=>x.Id == request.Id); 

                return Result<CATModulos>.Success(modulo);
            }
        }

    }
}
