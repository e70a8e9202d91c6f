/*
 * Lists, one page at a time, the people enrolled under any agreement of one entity. Each
 * NotasEstudiante row carries name, DPI, user id and edition, sorted by surname and then by given
 * names. Paging defaults to page 1 with 15 rows.
 */
using Application.Core;
using Application.DTOs;
using MediatR;
using Persistence;
using Domain;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CAT_Convenios
{
    public class ListEnrollByEntity
    {
        public class Query : IRequest<Result<PaginationDto<NotasEstudiante>>>
        {
            /// <summary>
            /// The entity key, converted to text for the comparison with MELRATRAEntidadIdEntidad.
            /// </summary>
            public int Id { get; set; }
            public int Page { get; set; } = 1;
            public int Size { get; set; } = 15;
        }

        public class Handler : IRequestHandler<Query, Result<PaginationDto<NotasEstudiante>>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<PaginationDto<NotasEstudiante>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The people enrolled through the entity's agreements: inscriptions carry the
                // agreement's CodigoInstitucional.
                var result = await (from a in _context.CATConvenios
                                    join b in _context.CATInscripciones on a.CodigoInstitucional equals b.CodigoInstitucional
                                    join c in _context.SGPersona on b.AppUserId equals c.AppUserId
                                    where a.MELRATRAEntidadIdEntidad == request.Id.ToString()
                                    orderby c.Apellidos, c.Nombres
                                    select new NotasEstudiante
                                    {
                                        // The join matches on CodigoInstitucional only, not on the
                                        // edition. One inscription therefore appears once for each
                                        // of the entity's agreements that share its code. A person
                                        // enrolled in two editions appears twice, with different
                                        // EdicionId values.
                                        Nombres = c.Nombres,
                                        Apellidos = c.Apellidos,
                                        AppUserId = c.AppUserId,
                                        DPI = c.DPI,
                                        EdicionId = b.CATEdicionesId
                                    }).ToPagedListAsync(request.Page, request.Size);

                // A TotalPages of zero or below is reported as 0.
                return Result<PaginationDto<NotasEstudiante>>.Success(new PaginationDto<NotasEstudiante>
                {
                    TotalPages = result.TotalPages > 0 ? result.TotalPages : 0,
                    Records = result
                });
            }
        }
    }
}
