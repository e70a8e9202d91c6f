/*
 * Returns one page of a single entity's agreements, newest Fecha first, with their requests, their
 * entity, and their edition with its course loaded. Paging defaults to page 1 with 15 records.
 */
using Application.Core;
using Application.DTOs;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace Application.CAT_Convenios
{
    public class ListByEntity
    {
        public class Query : IRequest<Result<PaginationDto<CATConvenios>>>
        {
            /// <summary>
            /// The entity key, compared as text with MELRATRAEntidadIdEntidad.
            /// </summary>
            public int Id { get; set; }
            public int Page { get; set; } = 1;
            public int Size { get; set; } = 15;
        }

        public class Handler : IRequestHandler<Query, Result<PaginationDto<CATConvenios>>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<PaginationDto<CATConvenios>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The entity key is stored as text, so the int Id is converted first: Id 7 matches
                // "7".
                var result = await _context.CATConvenios.Include(x => x.CATSolicitudConvenios).Include(x => x.MELRATRAEntidad).Include(x => x.CATEdiciones.CATCursos).Where(w => w.MELRATRAEntidadIdEntidad == request.Id.ToString())
                    .OrderByDescending(o => o.Fecha)
                    .ToPagedListAsync(request.Page, request.Size);

                // A TotalPages of zero or below is reported as 0.
                PaginationDto<CATConvenios> pagination = new PaginationDto<CATConvenios>()
                {
                    TotalPages = result.TotalPages > 0 ? result.TotalPages : 0,
                    Records = result
                };

                return Result<PaginationDto<CATConvenios>>.Success(pagination);
            }
        }
    }
}
