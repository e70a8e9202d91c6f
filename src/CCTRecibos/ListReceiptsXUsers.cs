/*
 * Lists the receipts of the user who has an active session. SetOperaciones resolves the session,
 * and the handler fails when the session is null. Otherwise it loads that client's receipts that
 * have a URL. Each receipt becomes a DTO with a formatted date and the name of the course whose
 * edition's account code matches the receipt's account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Application.Interfaces;
using Application.Operaciones;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTRecibos
{
    public class ListReceiptsXUsers
    {
        public class Query: IRequest<Result<List<CCTRecibosDto>>>
        {
        }

        public class Handler : IRequestHandler<Query, Result<List<CCTRecibosDto>>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            public Handler(IUserAccessor userAccessor, DataContext context = null)
            {
                _userAccessor = userAccessor;
                _context = context;
            }
            public async Task<Result<List<CCTRecibosDto>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // SetOperaciones is built for each request from the same context and user
                // accessor.
                var operaciones=  new SetOperaciones(_context,_userAccessor);
            
                    var response = new List<CCTRecibosDto>();
                  if(operaciones.userHasActiveSession() ==null)
                  {
                    return Result<List<CCTRecibosDto>>.Failure($"Debe de tener activa una sesion para poder realizar esta accion");

                  }
                 
                   // userHasActiveSession is called again inside this filter rather than reusing
                   // the result of the check above.
                   var receipts = await _context.CCTRecibo
                      .Where(x=> x.IdCliente == operaciones.userHasActiveSession().Id)
                      .Where(x=>x.UrlRecibo!= null)
                      .ToListAsync();
                    
                    foreach(var item in receipts)
                    {
                        // For each receipt, a separate synchronous query joins editions to courses
                        // on CATCursosId and takes the first course whose edition's CodigoCuenta
                        // equals the receipt's Cuenta. The null-conditional leaves name null when
                        // no edition matches.
                        string name = _context.CATEdiciones.Join(_context.CATCursos,
                                                     a => a.CATCursosId,
                                                     b => b.Id,
                                                     (a, b) => new { a, b })
                                                     .Where(x => x.a.CodigoCuenta == item.Cuenta)
                                                     .Select(x => new { x.b.Nombre })
                                                     .FirstOrDefault()?.Nombre;
                                                     
                        response.Add(new CCTRecibosDto{
                            Id = item.Id_Recibo,
                            Cuenta = item.Cuenta,
                            FechaEmision = item.FechaEmision.ToString("dd/MM/yyyy"),
                            Monto = item.Monto,
                            UrlRecibo = item.UrlRecibo,
                            NombreServicio =name,
                            
                        });
                    }
                // An empty list is still returned as a success.
                return Result<List<CCTRecibosDto>>.Success(response);
            }
        }      
        
    }
}
