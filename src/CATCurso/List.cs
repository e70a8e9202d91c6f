/*
 * Returns one page of courses, filtered to a single modality when one is given, together with the
 * total page count. Both branches page the query the same way.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Persistence;
using FluentValidation;
using Application.Core;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using Domain;
using Application.DTOs;

namespace Application.CATCurso
{
    public class List
    {
        public class Query : IRequest<Result<PaginationDto<CATCursos>>>
        {
            /// <summary>
            /// Defaults to the first page; Size has no default and stays 0 unless the caller sets
            /// it.
            /// </summary>
            public int PageNumber { get; set; } = 1; //Pagina
            public int Size { get; set; } //Tamaño de pagina
            /// <summary>
            /// An empty value means no modality filter is applied.
            /// </summary>
            public string TypeMod { get; set; } = string.Empty;

        }
        public class Handler : IRequestHandler<Query, Result<PaginationDto<CATCursos>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<PaginationDto<CATCursos>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // Placeholder only; both branches below replace it.
                PagedList<CATCursos> cursos = new(new List<CATCursos>(), 0, 0, 0);

                if (!string.IsNullOrEmpty(request.TypeMod))
                {
                    // Modalidad must equal TypeMod exactly for a course to be included.
                    cursos = await _context.CATCursos.Where(c => c.Modalidad == request.TypeMod).ToPagedListAsync(request.PageNumber, request.Size);
                }
                else
                {
                    cursos = await _context.CATCursos.ToPagedListAsync(request.PageNumber, request.Size);
                }


                // A negative TotalPages from the paged list is reported as 0.
                return Result<PaginationDto<CATCursos>>.Success(new PaginationDto<CATCursos>
                {
                    TotalPages = (cursos.TotalPages > 0) ? cursos.TotalPages : 0,
                    Records = cursos
                });
            }
        }
    }
}
