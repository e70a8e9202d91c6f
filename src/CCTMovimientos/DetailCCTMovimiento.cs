/*
 * Returns one client account's movements in date order, each with a running balance. The handler
 * joins movements to transaction types, filters them by client and account, and orders them by
 * date and then by type code. It then walks the rows in that order, carrying the balance from row
 * to row. A row of type 1 restarts the balance, and every other row adds or subtracts its value
 * according to its operation sign. The result is wrapped in a successful Result, which may hold an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTMovimientos
{
    public class DetailCCTMovimiento
    {
        
        public class ResponseData
        {
            public int Id { get; set; }
            public string Descripcion { get; set; }
            public string Operacion { get; set; }
            public decimal Valor { get; set; }
            public string Fecha { get; set; }
            public int TipoTransaccion { get; set; }
            public decimal SaldoActual { get; set; }
        }

        public class Query : IRequest<Result<List<ResponseData>>>
        {
            public string IdCliente { get; set; }
            public string Cuenta { get; set; }
        }


        public class Handler : IRequestHandler<Query, Result<List<ResponseData>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<List<ResponseData>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // Total is the running balance carried across rows; Total1 is the amount the
                // current row adds to it.
                decimal Total = 0, Total1 = 0;
                var parts = new List<ResponseData>();

                // Within one date, ordering by transaction type code puts a type 1 row ahead of
                // higher codes, so the balance it sets is in place before that day's other rows
                // are applied.
                var items = _context.CCTMovimiento
                .Join(_context.CCTTiposDeTransaccion,
                    movimientos => movimientos.CodigoTipoTransaccion,
                    transaccion => transaccion.CodigoTipoTransaccion,
                    (movimientos, transaccion) => new { movimientos, transaccion })
                .Where(x=> x.movimientos.IdCliente == request.IdCliente && x.movimientos.Cuenta == request.Cuenta)
                .OrderBy(x => x.movimientos.Fecha)
                .ThenBy(x => x.transaccion.CodigoTipoTransaccion)
                .Select(h => new ResponseData{
                    Id = 0,
                    Fecha = h.movimientos.Fecha.ToString("dd/MM/yyyy"),
                    Descripcion = h.transaccion.Descripcion,
                    Operacion = h.transaccion.Operacion,
                    TipoTransaccion = h.transaccion.CodigoTipoTransaccion,
                    Valor = h.movimientos.Valor,
                });

                foreach (var item in await items.ToListAsync())
                {
                    // A type 1 row overwrites the balance with its own value and adds nothing
                    // more; for example, a type 1 row of 1000 gives a balance of 1000 whatever
                    // came before.
                    if (item.TipoTransaccion == 1) { Total = item.Valor; Total1 = 0; } else { Total1 = item.Valor; }

                    // Operacion is parsed as a signed number and multiplies the row value: after
                    // that 1000, a row of 200 with Operacion "-1" gives 1000 + 200 * -1 = 800. A
                    // text that is not a number makes Convert throw.
                    Total = Total + Total1 * Convert.ToInt16(item.Operacion);

                    parts.Add(new ResponseData{ 
                        Id = item.Id,
                        Fecha = item.Fecha, 
                        Descripcion = item.Descripcion, 
                        Operacion = item.Operacion, 
                        Valor = item.Valor,
                        TipoTransaccion = item.TipoTransaccion,
                        SaldoActual = Total
                    });

                }
                return Result<List<ResponseData>>.Success(parts);
            }
        }
    }
}
