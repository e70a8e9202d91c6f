/*
 * Reads one account type by key. The query runs through AutoMapper's ProjectTo, which builds the
 * selected members from the mapping configuration, and returns the first row whose
 * CodigoTipoCuenta matches the request.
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

namespace Application.CCTTiposDeCuentas
{
    public class Details
    {
        public class Query : IRequest<Result<CCTTiposDeCuenta>>
        {
            public int CodigoTipoCuenta { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<CCTTiposDeCuenta>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;
            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;
            }

            public async Task<Result<CCTTiposDeCuenta>> Handle(Query request, CancellationToken cancellationToken)
            {
                // Success is returned even when no row matches; in that case the wrapped value is
                // null. The key comparison is applied to the projected CodigoTipoCuenta.
                return Result<CCTTiposDeCuenta>.Success(await _content.CCTTiposDeCuenta
                .ProjectTo<CCTTiposDeCuenta>(_mapper.ConfigurationProvider)
                .FirstOrDefaultAsync(x => x.CodigoTipoCuenta == request.CodigoTipoCuenta));
            }
        }
    }
}
