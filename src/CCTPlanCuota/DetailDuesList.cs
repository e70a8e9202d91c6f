/*
 * Returns the full list of plan detail rows produced by SetQuerys.GetCCTDetilDues, wrapped in a
 * success Result without further filtering. The nested DetaildDues class defines the row shape
 * that the query fills.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTPlanCuota
{
    public class DetailDuesList
    {
        public class Query :IRequest<Result<List<DetaildDues>>>{ }
        public class Handler : IRequestHandler<Query, Result<List<DetaildDues>>>
        {
            
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            
            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;

            }
             public async Task<Result<List<DetaildDues>>> Handle(Query request, CancellationToken cancellationToken)
            {
               // A new SetQuerys is built for each request over the injected context, so the query
               // runs on the handler's own context.
               var setQuery = new Application.SetQuery.SetQuerys(_context);
               var response= await   setQuery.GetCCTDetilDues();             
                // Success is returned even when the list is empty.
                return Result<List<DetaildDues>>.Success(response);
            }
            
        }
        /// <summary>
        /// Row shape returned by GetCCTDetilDues. Details.Handler reads Transaccion by
        /// codigoTransaccion, and AplicaInscripcion, ProcesoCargoAplicado and
        /// nombreCompletoUsuarioRegistra by Id, from these rows.
        /// </summary>
        public class  DetaildDues
        {
      
            public int Id { get; set; }
            public string Curso { get; set; }
            public string Edicion { get; set; }
            public decimal Monto { get; set; }
            public string Cuenta { get; set; }
            public string Transaccion { get; set; }
            /// <summary>
            /// Numeric transaction type code, compared in Details with a plan's
            /// CodigoTipoTransaccion.
            /// </summary>
            public int codigoTransaccion { get; set; }
            public DateTime? Fecha { get; set; }
            public string AplicaInscripcion { get; set; }
            public string ProcesoCargoAplicado { get; set; }
            public DateTime FechaRegistro { get; set; }
            public string UsuarioRegistra { get; set; }
            /// <summary>
            /// Kept apart from UsuarioRegistra; Details copies this full name into its own
            /// UsuarioRegistra field.
            /// </summary>
            public string  nombreCompletoUsuarioRegistra {get;set;}
        }
    }
}
