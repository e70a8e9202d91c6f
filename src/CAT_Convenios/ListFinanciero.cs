/*
 * Answers a MediatR query with one page of CATConvenios whose EstadoConvenio is 4 or 5, newest
 * Fecha first, along with their solicitudes, entity and edition courses. The handler builds a
 * single EF Core query, pages it through ToPagedListAsync, and returns the page and its total page
 * count in a successful Result.
 */
using MediatR;
using System.Threading.Tasks;
using System.Threading;
using Persistence;
using System.Linq;
using Domain;
using System.Net.Http;
using Microsoft.Extensions.Options;
using Application.Settings;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Layout.Borders;
using iText.IO.Image;
using System;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using Application.Core;
using Application.DTOs;

namespace Application.CAT_Convenios
{
    public class ListFinanciero
    {
        public class Query : IRequest<Result<PaginationDto<CATConvenios>>>
        {
            /// <summary>
            /// Page and Size are passed straight to ToPagedListAsync and are not checked here.
            /// </summary>
            public int Page { get; set; }
            public int Size { get; set; }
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
                // The Where after OrderByDescending still filters before paging, because both stay
                // on the query that ToPagedListAsync receives.
                var financiamiento = await _context.CATConvenios
                .Include( x => x.CATSolicitudConvenios).Include(x => x.MELRATRAEntidad)
                .Include (x => x.CATEdiciones.CATCursos)
                .OrderByDescending(o => o.Fecha).Where(w => w.EstadoConvenio == 4 || w.EstadoConvenio == 5).ToPagedListAsync(request.Page, request.Size);
               
                // Records is the paged list itself, and TotalPages is read from it.
                return Result<PaginationDto<CATConvenios>>.Success(new PaginationDto<CATConvenios>
            {
                 TotalPages = financiamiento.TotalPages,
                 Records = financiamiento
            });
            }
        }
    }
}
