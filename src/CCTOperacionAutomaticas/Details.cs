/*
 * Fetches a single automatic operation by client, account, transaction type and start period. The
 * handler projects the table through the AutoMapper configuration into the same entity type. It
 * takes the first row whose four fields all equal the request's values and wraps that row in a
 * success result.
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

namespace Application.CCTOperacionAutomaticas
{
    public class Details
    {
        public class Query : IRequest<Result<CCTOperacionAutomatica>>
        {
            public string IdCliente { get; set; }
            public string Cuenta { get; set; }
            public int CodigoTipoTransaccion { get; set; }
            public int PeriodoInicial { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<CCTOperacionAutomatica>>
        {
            private readonly DataContext _content;

            private readonly IMapper _mapper;

            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;
            }

            public async Task<Result<CCTOperacionAutomatica>> Handle(Query request, CancellationToken cancellationToken)
            {
                // ProjectTo builds the SELECT from the mapping configuration, and the four-field
                // filter after it is part of the same query run by the database.
                var res = await _content
                .CCTOperacionAutomatica
                .ProjectTo<CCTOperacionAutomatica>(_mapper.ConfigurationProvider)
                .FirstOrDefaultAsync(x => x.IdCliente == request.IdCliente && x.Cuenta == request.Cuenta && x.CodigoTipoTransaccion == request.CodigoTipoTransaccion && x.PeriodoInicial == request.PeriodoInicial);

                // A request with no matching row still yields success, with a null value inside
                // the result.
                return Result<CCTOperacionAutomatica>.Success(res);
            }
        }
    }
}
