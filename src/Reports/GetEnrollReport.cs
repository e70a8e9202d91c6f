/*
 * Looks up enrollment report rows by an exact DPI, by part of a name, or both. ReportDTO holds
 * contact, course and date fields for one enrollment. The handler reads ReportEnrollment directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using Domain.Procedure;
using MediatR;
using Persistence;

using System.Data;
using Microsoft.EntityFrameworkCore;

namespace Application.Reports
{

    public class ReportDTO
    {
        public string Email { get; set; }
        public string Telephone { get; set; }
        public string FullName { get; set; }
        public string LastName { get; set; }
        public string DPI { get; set; }
        public string Entidad { get; set; }
        public string Dependencia { get; set; }
        public string CourseName { get; set; }
        public string Edition { get; set; }
        public DateTime FechaDeInicioDuracion { get; set; }
        public int Estado { get; set; }
        public DateTime FechaCreacion { get; set; }

    }

    public class EnrollReport
    {
        /// <summary>
        /// Leaving either property null turns off that filter. With both null, every
        /// ReportEnrollment row is returned.
        /// </summary>
        public class Query : IRequest<Result<List<ReportEnrollment>>>
        {
            public string DPI { get; set; }

            public string FullName { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<List<ReportEnrollment>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<ReportEnrollment>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The DPI test is an exact match. For names, the stored FullName and LastName are
                // lowercased but the request text is used as given. For example, FullName "ana"
                // matches a stored "Ana María", while "Ana" relies on how the comparison treats
                // case.
                return Result<List<ReportEnrollment>>.Success(_context.ReportEnrollment.Where(a => (request.DPI == null || a.DPI == request.DPI) && (request.FullName == null || (a.FullName.ToLower().Contains(request.FullName) || a.LastName.ToLower().Contains(request.FullName)))).ToList());
            }


        }
    }


}
