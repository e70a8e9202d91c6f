/*
 * Fetches one document type by CodigoTipoDocumento. The query is projected through AutoMapper's
 * ProjectTo using the mapper's configuration, and only the first matching row is taken.
 */
using Application.Core;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTTiposDeDocumentos
{
    public class Details
    {
        public class Query : IRequest<Result<CCTTiposDeDocumento>>
        {
            public int CodigoTipoDocumento { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<CCTTiposDeDocumento>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;
            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;
            }

            public async Task<Result<CCTTiposDeDocumento>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The result is always a success. When no row has the requested key,
                // FirstOrDefaultAsync yields null, and that null is what gets wrapped.
                return Result<CCTTiposDeDocumento>.Success(await _content.CCTTiposDeDocumento
                .ProjectTo<CCTTiposDeDocumento>(_mapper.ConfigurationProvider)
                .FirstOrDefaultAsync(x => x.CodigoTipoDocumento == request.CodigoTipoDocumento));
            }
        }
    }
}
