/*
 * Looks up the person whose AppUserId equals the query's CUI and returns every Diplomas row whose
 * Dpi matches that person's DPI. The person lookup comes first because degrees are keyed by DPI,
 * not by the user id the caller supplies.
 */
using System;
using MediatR;
using Persistence;
using Application.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Application.Interfaces;
using Application.Toolbox;
using Application.Operaciones;
using Domain;

namespace Application.CAT.CATDocumentos
{
    public class DegreesByUser
    {
        public DegreesByUser()
        {
        }
        public class Query : IRequest<Result<List<Degree>>>
        {
            public string CUI { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<List<Degree>>>
        {
            public readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<Degree>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // FirstOrDefaultAsync takes a single row if several persons share the user id. If
                // there is none, the handler stops with a failure and never queries the degrees.
                var current = await _context.SGPersona.Where(w => w.AppUserId == request.CUI).FirstOrDefaultAsync(cancellationToken);
                if (current == null) return Result<List<Degree>>.Failure("Persona no encontrada");
                return Result<List<Degree>>.Success(await _context.Diplomas.Where(w => w.Dpi == current.DPI).ToListAsync(cancellationToken));
            }
        }
    }
}
