/*
 * Lists every course whose Nivel matches the requested CodigoDireccion, without paging or
 * ordering. The handler has no failure path: no matches still return success.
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

namespace Application.CATCurso
{
    public class ListByCategory
    {
        public class Query : IRequest<Result<List<CATCursos>>>
        {
            /// <summary>
            /// Compared as text against Nivel, not as a number.
            /// </summary>
            public int CodigoDireccion { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<List<CATCursos>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<CATCursos>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The int is turned into text before comparing, so 3 matches a Nivel of "3" but
                // not "03".
                var cursos = await _context.CATCursos
                .Where(x => x.Nivel == request.CodigoDireccion.ToString()).ToListAsync();

                return Result<List<CATCursos>>.Success(cursos);
            }
        }
    }
}
