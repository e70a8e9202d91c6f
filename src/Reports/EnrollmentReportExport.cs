/*
 * Returns enrollment report rows for an export, filtered by a search text and a creation year. The
 * text filter and the newest-first ordering run in the database. The year filter runs afterwards
 * in memory on the loaded list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Domain;
using Domain.Procedure;
using MediatR;
using Persistence;

using System.Data;
using Microsoft.EntityFrameworkCore;

namespace Application.Reports
{
    public class EnrollmentReportExport
    {
        /// <summary>
        /// Search is matched as a substring against several text columns. Year is compared to the
        /// year of FechaCreacion.
        /// </summary>
        public class Command : IRequest<Result<List<ReportEnrollment>>>
        {
            
            public string Search { get; set; }
            public int Year { get; set; }
        }
        public class Handler : IRequestHandler<Command, Result<List<ReportEnrollment>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }
            public async Task<Result<List<ReportEnrollment>>> Handle(Command request, CancellationToken cancellationToken)
            {
                // A row passes if any one of the six columns contains Search. ToListAsync ends the
                // database part, so only the year check runs in memory. The in-memory Where keeps
                // the descending date order.
                return Result<List<ReportEnrollment>>.Success((await _context.ReportEnrollment.Where
                    (w => w.FullName.Contains(request.Search)
                    ||  w.LastName.Contains(request.Search)
                    || w.DPI.Contains(request.Search)
                    || w.CodigoIns.Contains(request.Search)
                    ||  w.CourseName.Contains(request.Search)
                    || w.Edition.Contains(request.Search))
                    .OrderByDescending(x=>x.FechaCreacion).ToListAsync())
                    .Where(w=> w.FechaCreacion.Year==request.Year).ToList());
            }
        }
    }
}
