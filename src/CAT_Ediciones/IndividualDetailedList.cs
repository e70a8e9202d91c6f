/*
 * Returns every edition whose Year equals the year of ToolBoxHelper.todayDate(), in the same id,
 * code and date-range shape that IndividualDetailed produces.
 */
using MediatR;
using Persistence;
using Application.Core;
using Microsoft.EntityFrameworkCore;
using Application.Operaciones;
using Application.Toolbox;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CAT_Ediciones
{
    public class IndividualDetailedList
    {
        public IndividualDetailedList()
        {
        }
        public class Query : IRequest<Result<List<Response>>>
        {
            public string CodigoCuenta { get; set; }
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
                ToolBoxHelper helper = new ToolBoxHelper();
                List<Response> response = new List<Response>();
                // Only the Year column is compared, so the edition's own dates play no part in the
                // selection. An edition that spans two years appears only under its Year value.
                var ediciones = await _context.CATEdiciones.Where(x => x.Year == helper.todayDate().Year).ToListAsync();
                foreach (var edicion in ediciones)
                {
                    // The date range uses the same "Del … al …" text and dd/MM/yyyy format as
                    // IndividualDetailed.
                    response.Add(new Response
                    {
                        Id = edicion.Id,
                        Codigo = edicion.CodigoCuenta,
                        Fechas =
                            "Del " + edicion.FechaDeInicioDuracion.ToString("dd/MM/yyyy") +
                            " al " + edicion.FechaDeFinalizacionDuracion.ToString("dd/MM/yyyy"),
                    });
                }
                // Unlike IndividualDetailed, a year with no editions yields success with an empty
                // list, not a failure.
                return Result<List<Response>>.Success(response);

            }
        }
    }
}
