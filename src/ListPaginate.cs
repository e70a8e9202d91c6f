/*
 * Returns one page of CATSolicitudConvenio rows, newest CreatedAt first, together with the page
 * count: a MediatR query's handler pages the ordered query and copies the result into a
 * PaginationDto wrapped in a successful Result.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Persistence;
using Application.Core;
using Microsoft.EntityFrameworkCore;
using Domain;
using System.Linq;
using System;
using Application.DTOs;

namespace Application
{
    public class ListPaginate
    {
        public class Query : IRequest<Result<PaginationDto<CATSolicitudConvenio>>>
        {
            public int Page { get; set; }
            public int Size { get; set; }
        }

        public class Handler: IRequestHandler<Query, Result<PaginationDto<CATSolicitudConvenio>>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<PaginationDto<CATSolicitudConvenio>>> Handle(Query request,
                CancellationToken cancellationToken)
            {
                // Ordering comes before paging, so each page slices the same descending sequence;
                // Page and Size go straight to ToPagedListAsync.
                var list = await _context.CATSolicitudConvenios
                    .OrderByDescending(o => o.CreatedAt)
                    .ToPagedListAsync(request.Page,request.Size);
                
                var pag = new PaginationDto<CATSolicitudConvenio>();
                // Any page count at or below zero becomes 0; a count of 3, for example, stays 3.
                pag.TotalPages = (list.TotalPages > 0) ? list.TotalPages : 0;
                pag.Records = list;

                return Result<PaginationDto<CATSolicitudConvenio>>.Success(pag);
            }
        }
    }
}
