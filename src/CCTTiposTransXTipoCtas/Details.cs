/*
 * Fetches one CCTTiposTransXTipoCta by account type and transaction type. The query is projected
 * through AutoMapper's configuration, so the SELECT is built from the mapping and runs in the
 * database.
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

namespace Application.CCTTiposTransXTipoCtas
{
    public class Details
    {
        public class Query : IRequest<Result<CCTTiposTransXTipoCta>>
        {
            public int CodigoTipoCuenta { get; set; }
            public int CodigoTipoTransaccion { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<CCTTiposTransXTipoCta>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;
            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;
            }
            public async Task<Result<CCTTiposTransXTipoCta>> Handle(Query request, CancellationToken cancellationToken)
            {
                // FirstOrDefaultAsync yields null when no row matches, and that null is still
                // wrapped in Success. A missing record therefore comes back as a successful Result
                // that holds null, not as a Failure.
                return Result<CCTTiposTransXTipoCta>.Success(await _content.CCTTiposTransXTipoCta
                    .ProjectTo<CCTTiposTransXTipoCta>(_mapper.ConfigurationProvider)
                    .FirstOrDefaultAsync(x => x.CodigoTipoCuenta == request.CodigoTipoCuenta && x.CodigoTipoTransaccion == request.CodigoTipoTransaccion));
            }
        }
    }
}
