/*
 * Returns one page of all agreements, newest Fecha first, with their requests, their entity, and
 * their edition with its course loaded.
 */
using Application.Core;
using Application.DTOs;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CAT_Convenios
{
    public class List
    {
        /// <summary>
        /// Page and Size have no defaults here, so they are 0 unless the request supplies them.
        /// </summary>
        public class Query : IRequest<Result<PaginationDto<CATConvenios>>>
        {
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
                // Sorting runs before paging, so page 1 holds the most recent agreements.
                var result = await _context.CATConvenios.Include(x => x.CATSolicitudConvenios).Include(x => x.MELRATRAEntidad).Include(x => x.CATEdiciones.CATCursos)
                    .OrderByDescending(o => o.Fecha)
                    .ToPagedListAsync(request.Page, request.Size);

                // TotalPages is copied unchanged from the paged result, which also serves directly
                // as Records.
                PaginationDto<CATConvenios> pagination = new PaginationDto<CATConvenios>() 
                { 
                    TotalPages = result.TotalPages,
                    Records = result
                };

                return Result<PaginationDto<CATConvenios>>.Success(pagination);
            }
        }
    }
}
