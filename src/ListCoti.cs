/*
 * Handles a MediatR query for one page of the CATCoti rows whose Convenio equals IdConvenio,
 * wrapped in a PaginationDto together with the page count.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application
{
    public class ListCoti
    {
        public class Query : IRequest<Result<PaginationDto<CATCoti>>>{
            public int IdConvenio {get;set;}
            public int Page { get; set; }
            public int Size { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<PaginationDto<CATCoti>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context){
                _context = context;
            }

            public async Task<Result<PaginationDto<CATCoti>>> Handle(Query request, CancellationToken cancellationToken)
            {
                var query = await _context.Cotizaciones
                .Where(w=> w.Convenio == request.IdConvenio)
                .OrderBy(o => o.Id)
                .ToPagedListAsync(request.Page, request.Size);

                return Result<PaginationDto<CATCoti>>.Success(new PaginationDto<CATCoti>(){
                    TotalPages = query.TotalPages>0?query.TotalPages:0,
                    Records = query
                });
            }
        }
    }
}
