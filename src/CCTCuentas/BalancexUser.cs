/*
 * Adds up a client's positive account balances into a single debt figure. The handler filters
 * CCTCuenta rows by client id and by SaldoActual above zero, and projects each balance into a
 * SaldoUsuario. It then sums them in memory and wraps the total in a one-element list inside a
 * successful Result.
 */
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTCuentas
{
    public class SaldoUsuario
    {
        public decimal Deuda { get; set; }  
    }
    
    public class BalancexUser
    {
        public BalancexUser() 
        {
            
        }
        
        public class Query : IRequest<Result<List<SaldoUsuario>>>
        {
            public string alumnoId { get; set; }
        }
        
        public class Handler : IRequestHandler<Query, Result<List<SaldoUsuario>>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }
            
            public async Task<Result<List<SaldoUsuario>>> Handle(Query request, CancellationToken cancellationToken)
            {
                var totaldeuda = new List<SaldoUsuario>(); 
                decimal totalBalance = 0;

                // Only balances above zero count, so zero or negative balances are excluded and
                // cannot lower the total; the filter and the projection run in the database.
                var deuda= await _context.CCTCuenta
                    .Where(cuenta => cuenta.SaldoActual > 0  && cuenta.IdCliente == request.alumnoId)
                    .OrderBy(cuenta => cuenta.SaldoActual)
                    .Select(cuenta => new SaldoUsuario
                    {
                        Deuda = cuenta.SaldoActual
                    })
                    .ToListAsync();

                foreach (var item in deuda)
                {
                    totalBalance += item.Deuda;
                }
                
                // The list always holds exactly one item: balances of 100.50 and 20 give 120.50,
                // and a client with no matching accounts gets 0.
                totaldeuda.Add(new Application.CCTCuentas.SaldoUsuario { Deuda = totalBalance });


                return Result<List<SaldoUsuario>>.Success(totaldeuda);

            }
        }
        
    }
}
