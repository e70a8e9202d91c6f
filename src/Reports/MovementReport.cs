/*
 * Lists this month's active payment slips (Boletas) with their payer and course, either one page
 * at a time (MovementReport) or all at once for export (MovementReportExport). Both handlers run
 * the same query: slips whose person is catalogued under the current year and the current month's
 * name, with Status true, projected into MovementReportResponse. The paged handler sorts by Id
 * ascending and pages through PagedList; the export handler returns the whole list. Both rethrow
 * any failure as a plain Exception whose message is the original exception's full text.
 */
using Application.Core;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Application.DTOs;
using FluentValidation;
using AutoMapper.QueryableExtensions;
using Persistence;
using Application.Interfaces;
using Microsoft.EntityFrameworkCore;
using Application.Pagination;
using System.Linq;
using System.Runtime.Intrinsics.X86;
using System.Data.Common;
using System.Data;

namespace Application.Reports
{

    /// <summary>
    /// Flat report row. Monto and FechaPago are copied as strings, and TipoPago is the payment
    /// method id, not its name.
    /// </summary>
    public class MovementReportResponse
    {
        public int Id { get; set; }
        public string NumeroDocumentoContable { get; set; }
        public string NumeroBoleta { get; set; }
        public string Nombre { get; set; }
        public string NombreCurso { get; set; }
        public string CodigoDeCurso { get; set; }
        public string Monto { get; set; }
        public string FechaPago { get; set; }
        public int TipoPago { get; set; }
    }
    public class MovementReport
    {
        /// <summary>
        /// Search, Page and Size go into the PaginationRequest unchanged; the sort is fixed in the
        /// handler.
        /// </summary>
        public class Command : IRequest<Result<PaginationDto<MovementReportResponse>>>
        {
            public string Search { get; set; }
            public int Page { get; set; }
            public int Size { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<PaginationDto<MovementReportResponse>>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
               _context = context;
            }

            public async Task<Result<PaginationDto<MovementReportResponse>>> Handle(Command request, CancellationToken cancellationToken)
            {
                try
                {
                    // Sorting is fixed to Id ascending, so pages follow slip ids whatever the
                    // caller wants.
                    var paginationRequest = new PaginationRequest
                    {
                        Search = request.Search,
                        Page = request.Page,
                        Size = request.Size,
                        SortField = "Id",
                        SortDirection = "ASC"
                    };
                    // The month is matched by name, using the current culture's full month name:
                    // in March under en-US this is "March". CATMes.Mes must therefore hold names
                    // in the server's culture for any row to match.
                    var mes = DateTime.Now.ToString("MMMM");
                    // Year and month come from the person's CATAnio and CATMes, not from
                    // FechaPago, and both use the server's local clock. Only slips with Status
                    // true are kept.
                    var query = _context.Boletas
                        .Include(x => x.SGPersona)
                        .ThenInclude(x => x.CATAnio)
                        .Include(x => x.SGPersona)
                        .ThenInclude(x => x.CATMes)
                        .Include(x => x.SGPersonaCurso)
                        .ThenInclude(x => x.CATCurso)
                        .AsQueryable()
                        .Where(x => x.SGPersona.CATAnio.Anio == DateTime.Now.Year)
                        .Where(x => x.SGPersona.CATMes.Mes == mes)
                        .Where(x => x.Status == true)
                        .AsQueryable()
                        .Select(s => new MovementReportResponse
                        {
                            Id = s.Id,
                            NumeroDocumentoContable = s.NumeroTransaccionRecibo,
                            NumeroBoleta = s.NumeroBoleta,
                            NombreCurso = s.SGPersonaCurso.CATCurso.Descripcion,
                            CodigoDeCurso = s.SGPersonaCurso.CATCurso.Codigo,
                            Nombre = s.SGPersona.Nombres + " " + s.SGPersona.Apellidos,
                            Monto = s.Monto,
                            TipoPago = s.CATMetodoPagoId,
                            FechaPago = s.FechaPago
                        });

                    // Nothing has run against the database yet; the deferred query goes to
                    // PagedList with the fixed Id sort.
                    var response = await PagedList<MovementReportResponse>.CreateAsync(query, paginationRequest);
                    return Result<PaginationDto<MovementReportResponse>>.Success(response.ToDto());
                }
                catch (Exception ex)
                {
                    // Wraps ex.ToString(), so the new message holds the original type, message and
                    // stack trace, while the exception itself becomes a plain Exception.
                    throw new Exception(ex.ToString());
                }

            }
        }
    }

    /// <summary>
    /// Export twin of MovementReport with the same filters and projection but no paging or sort:
    /// the whole month comes back in one list.
    /// </summary>
    public class MovementReportExport
    {
        public class Command : IRequest<Result<List<MovementReportResponse>>>
        {
            public string Search { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<List<MovementReportResponse>>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<MovementReportResponse>>> Handle(Command request, CancellationToken cancellationToken)
            {
                try
                {
                  var mes = DateTime.Now.ToString("MMMM");
                  // ToListAsync runs the query here, so a month with many slips is loaded entirely
                  // into memory.
                  var movements = await _context.Boletas
                      .Include(x => x.SGPersona)
                      .ThenInclude(x => x.CATAnio)
                      .Include(x => x.SGPersona)
                      .ThenInclude(x => x.CATMes)
                      .Include(x => x.SGPersonaCurso)
                      .ThenInclude(x => x.CATCurso)
                      .AsQueryable()
                      .Where(x => x.SGPersona.CATAnio.Anio == DateTime.Now.Year)
                      .Where(x => x.SGPersona.CATMes.Mes == mes)
                      .Where(x => x.Status == true)
                      .AsQueryable()
                      .Select(s => new MovementReportResponse
                        {
                            Id = s.Id ,
                            NumeroDocumentoContable = s.NumeroTransaccionRecibo ,
                            NumeroBoleta = s.NumeroBoleta,
                            NombreCurso = s.SGPersonaCurso.CATCurso.Descripcion,
                            CodigoDeCurso = s.SGPersonaCurso.CATCurso.Codigo,
                            Nombre = s.SGPersona.Nombres+" "+ s.SGPersona.Apellidos,
                            Monto = s.Monto,
                            TipoPago = s.CATMetodoPagoId,
                            FechaPago = s.FechaPago
                        })
                    .ToListAsync();

                    return Result<List<MovementReportResponse>>.Success(movements);
                    
                }
                catch (Exception ex)
                {

                    // Same wrapping as in MovementReport: the original exception's text becomes
                    // the message of a plain Exception.
                    throw new Exception(ex.ToString());
                }


            }
        }
    }
}
