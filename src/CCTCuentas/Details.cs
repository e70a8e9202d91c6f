/*
 * Fetches a single account by client id and account code, shaping it through the AutoMapper
 * configuration before returning it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTCuentas
{
    public class Details
    {
        public Details()
        {
        }

        public class Query : IRequest<Result<CCTCuenta>>
        {

            public string IdCliente { get; set; }

            public string Cuenta { get; set; }
        }


        public class Handler : IRequestHandler<Query, Result<CCTCuenta>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;


            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;
            }
            public async Task<Result<CCTCuenta>> Handle(Query request, CancellationToken cancellationToken)
            {
                // ProjectTo builds the selection from the mapping configuration inside the SQL
                // query, and the match on both key fields then picks the first row.
                var response = await _content.CCTCuenta
                    .ProjectTo<CCTCuenta>(_mapper.ConfigurationProvider)
                    .FirstOrDefaultAsync(x => x.IdCliente == request.IdCliente && x.Cuenta == request.Cuenta);

                // When nothing matches, response is null and is still wrapped as Success, so an
                // empty value, not a failure, signals that the account was not found.
                return Result<CCTCuenta>.Success(response);

            }








            }



        }
    }
