/*
 * Finds editions by their account code and returns each one as its id, the code, and a readable
 * date range built from its duration start and end dates.
 */
using MediatR;
using Persistence;
using Application.Core;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CAT_Ediciones
{
    public class IndividualDetailed
    {
        public IndividualDetailed()
        {
        }
        public class Query: IRequest<Result<List<Response>>>{
            public string CodigoCuenta {get; set;}
        }
        public class Handler : IRequestHandler<Query, Result<List<Response>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<Response>>> Handle(Query request, CancellationToken cancellationToken)
            {
                List<Response> response = new List<Response>();
                // Several editions can share one code, which is why the result is a list. When
                // none match, the handler returns a failure instead of an empty list.
                var ediciones = await _context.CATEdiciones.Where(x => x.CodigoCuenta == request.CodigoCuenta).ToListAsync();
                if(ediciones.Count() == 0){
                    return Result<List<Response>>.Failure("Edicion no encontrada");
                }
                foreach(var edicion in ediciones){
                    response.Add(new Response
                    {
                        Id = edicion.Id,
                        Codigo = edicion.CodigoCuenta,
                        Fechas = 
                            "Del "+ edicion.FechaDeInicioDuracion.ToString("dd/MM/yyyy") + 
                            " al " + edicion.FechaDeFinalizacionDuracion.ToString("dd/MM/yyyy"),
                    });
                }
                return Result<List<Response>>.Success(response);

            }
        }
    }
}
