/*
 * Fetches a single movement that matches client, account, transaction type, transaction number and
 * date. The query is projected through AutoMapper's ProjectTo into the same CCTMovimiento type, so
 * the mapping configuration decides which columns are read. The filter is applied to that
 * projection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTMovimientos
{
    public class Details
    {
        public class Query : IRequest<Result<CCTMovimiento>>
        {
            public string IdCliente { get; set; }
            public string Cuenta { get; set; }
            public int CodigoTipoTransaccion { get; set; }
            public string NumeroTransaccion { get; set; }
            public DateTime Fecha { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<CCTMovimiento>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;

            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;
            }

            public async Task<Result<CCTMovimiento>> Handle(Query request, CancellationToken cancellationToken)
            {
                // Fecha must match exactly, including the time part; when nothing matches,
                // FirstOrDefaultAsync yields null and the result is still a Success carrying null.
                return Result<CCTMovimiento>.Success(await _content.CCTMovimiento
                    .ProjectTo<CCTMovimiento>(_mapper.ConfigurationProvider)
                    .FirstOrDefaultAsync(x => x.IdCliente == request.IdCliente
                        && x.Cuenta == request.Cuenta
                        && x.CodigoTipoTransaccion == request.CodigoTipoTransaccion
                        && x.NumeroTransaccion == request.NumeroTransaccion
                        && x.Fecha == request.Fecha));
            }
        }
    }
}
