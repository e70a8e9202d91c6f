/*
 * Lists the signed-in user's accounts with their balances. The user name comes from the user
 * accessor, and SetQuerys.GetUserAccountsAsync returns one string array per account. Each array
 * becomes a DataRes: its positions map to client id, account, description, balance and last
 * movement, and entries are numbered from 1 in the order they are returned.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Data.Common;
using Application.SetQuery;

namespace Application.CCTMovimientos
{
    public class DataRes
    {
        public int Id { get; set; }
        public string idCliente { get; set; }
        public string cuenta { get; set; }
        public string Descripcion { get; set; }
        public string DescripcionMovimiento { get; set; }
        public decimal Saldo { get; set; }
        public string UltimoMovimiento { get; set; }

    }

    public class ListByUser
    {
        public class Query : IRequest<Result<List<DataRes>>> { }

        public class Handler : IRequestHandler<Query, Result<List<DataRes>>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _context = context;
                _userAccessor = userAccessor;
            }

            
            public async Task<Result<List<DataRes>>> Handle(Query request, CancellationToken cancellationToken)
            {
                var data = new List<DataRes>();
                int i = 0;
                SetQuery.SetQuerys find = new SetQuery.SetQuerys();

                // Every row is expected to hold at least six entries, since index 5 is read;
                // position 3 is not used, and DescripcionMovimiento is left null.
                var list = await find.GetUserAccountsAsync<string[]>(_context, _userAccessor.GetUsername());

                foreach (var x in list) { 
                    // Decimal.Parse reads the balance text using the current culture and throws on
                    // text it cannot read, which ends the whole request.
                    data.Add(
                        new DataRes{
                            Id = ++i, 
                            idCliente = x[0],
                            cuenta = x[1],
                            Descripcion = x[2],
                            Saldo = Decimal.Parse(x[4]),
                            UltimoMovimiento = x[5]
                        }
                    );
                };
                if (data != null) {
                    return Result<List<DataRes>>.Success(data);
                }
                return Result <List<DataRes>>.Failure("No se encontraron movimientos relacionados con el filtro.");
            }
        }
    }
}
