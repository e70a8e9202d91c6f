/*
 * Returns every payment-plan entity, unfiltered, with its edition and that edition's course
 * loaded, wrapped in a success Result. It also declares ResCCTPlanCuota, a flat shape with text
 * fields in place of codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTPlanCuota
{
   public class List
    {
        public class Query : IRequest<Result<List<Domain.CCTPlanCuotas>>> { }
        public class Handler : IRequestHandler<Query, Result<List<Domain.CCTPlanCuotas>>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;
            
            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;

            }
            public async Task<Result<List<Domain.CCTPlanCuotas>>> Handle(Query request, CancellationToken cancellationToken)
            {
               
                // The nested Include path loads both CATEdiciones and CATCursos, and the
                // cancellation token is passed to the query.
                return Result<List<Domain.CCTPlanCuotas>>.Success( 
                await _context.CCTPlanCuotas.Include(x=> x.CATEdiciones.CATCursos ).ToListAsync(cancellationToken));

            }
            
        }        
    }
    /// <summary>
    /// Flat shape with a course name and text fields; the handler above returns entities, not this
    /// type.
    /// </summary>
    public class ResCCTPlanCuota
    {
        public int Id { get; set; }
        public decimal Monto { get; set; }
        public string TipoTransaccion { get; set; }
        public DateTime? FechaCobroProgramado { get; set; }
        public string AplicaEnInscripcion { get; set; }
        public string ProcesoCargosAplicado { get; set; }
        public DateTime? FechaRegistro { get; set; }
        public string Curso {get;set;}
    }
}
