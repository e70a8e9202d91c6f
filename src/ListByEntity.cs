/*
 * Handles a MediatR query for one page of an entity's CATSolicitudConvenio rows, newest first,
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
    public class ListByEntity
    {
        public class Query : IRequest<Result<PaginationDto<CATSolicitudConvenio>>>{
            public int Entity {get;set;}
            public int Page { get; set; }
            public int Size { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<PaginationDto<CATSolicitudConvenio>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context){
                _context = context;
            }

            public async Task<Result<PaginationDto<CATSolicitudConvenio>>> Handle(Query request, CancellationToken cancellationToken)
            {
                var query = await _context.CATSolicitudConvenios
                .Where(w=>w.MELRATRAEntidad == request.Entity.ToString())
                .OrderByDescending(o=>o.CreatedAt)
                .ToPagedListAsync(request.Page, request.Size);

                return Result<PaginationDto<CATSolicitudConvenio>>.Success(new PaginationDto<CATSolicitudConvenio>(){
                    TotalPages = query.TotalPages>0?query.TotalPages:0,
                    Records = query
                });
            }
        }
    }
}
