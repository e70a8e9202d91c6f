/*
 * Loads one transaction type by CodigoTipoTransaccion. The query is projected through AutoMapper's
 * ProjectTo with the mapper's configuration, and the first row whose key matches is taken.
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

namespace Application.CCTTiposDeTransacciones
{
    public class Details
    {
        public class Query : IRequest<Result<CCTTiposDeTransaccion>>
        {
            public int CodigoTipoTransaccion { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<CCTTiposDeTransaccion>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;
            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;
            }

            public async Task<Result<CCTTiposDeTransaccion>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The result is wrapped as a success in every case. If no transaction type has the
                // requested key, the wrapped value is null, and callers must distinguish that from
                // a found row.
                return Result<CCTTiposDeTransaccion>.Success(await _content.CCTTiposDeTransaccion
                .ProjectTo<CCTTiposDeTransaccion>(_mapper.ConfigurationProvider)
                .FirstOrDefaultAsync(x => x.CodigoTipoTransaccion == request.CodigoTipoTransaccion));
            }
        }
    }
}
