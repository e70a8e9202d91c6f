/*
 * Returns every edition of one course as flat Response objects. ListXcourse.Handler filters
 * CATEdiciones by CATCursosId, loads the related course eagerly and copies each edition's fields
 * into a Response. A course with no editions is reported as a failure rather than as an empty
 * list.
 */
using System;
using MediatR;
using Persistence;
using Application.Core;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using Domain;
using Microsoft.EntityFrameworkCore;

namespace Application.CAT.CATEdiciones
{
    /// <summary>
    /// Output shape for ListXcourse: one edition's enrollment window, duration window, capacity
    /// figures and flags, plus the edition Year and its course as the CATCursos entity.
    /// </summary>
    public class Response
    {
        public int Id { get; set; }
        public int NumeroEdicion { get; set; }
        public string CodigoCuenta { get; set; }
        public DateTime FechaDeInicioInscripcion { get; set; }
        public DateTime FechaDeFinalizacionInscripcion { get; set; }
        public DateTime FechaDeInicioDuracion { get; set; }
        public DateTime FechaDeFinalizacionDuracion { get; set; }
        public int LimiteCupo { get; set; }
        public int CupoActual { get; set; }
        public bool EdicionEspecial { get; set; }
        public bool PreInscripcion { get; set; }
        public string AprobadoPor { get; set; }
        public int CATCursosId { get; set; }
        public Domain.CATCursos CATCursos { get; set; }
        public int Year { get; set; }
    }
    public class ListXcourse
    {
        public ListXcourse()
        {
        }
        public class Query : IRequest<Result<List<Response>>>
        {
            /// <summary>
            /// The course whose editions are listed, compared by exact equality with
            /// CATEdiciones.CATCursosId.
            /// </summary>
            public int CATCursosId { get; set; }

        }
        public class Handler : IRequestHandler<Query, Result<List<Response>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }
            public async Task<Result<List<Response>>> Handle(Query request, CancellationToken cancellationToken)
            {
                List<Response> response = new List<Response>();
                // Include loads the related course in the same query, so the CATCursos value
                // copied into each Response is populated.
                var ediciones = await _context.CATEdiciones.Where(x => x.CATCursosId == request.CATCursosId).Include(x => x.CATCursos).ToListAsync();
                // An unknown course id and a course that simply has no editions both end here, and
                // the message does not tell them apart.
                if(ediciones.Count() == 0){
                    return Result<List<Response>>.Failure("Edicion no encontrada");
                }
                // The copy keeps the query's order and maps field for field. CATCursos is assigned
                // exactly as it was loaded with the edition.
                foreach(var p in ediciones){
                    response.Add(new Response
                        {
                            Id = p.Id,
                            NumeroEdicion = p.NumeroEdicion,
                            CodigoCuenta = p.CodigoCuenta,
                            FechaDeInicioInscripcion = p.FechaDeInicioInscripcion,
                            FechaDeFinalizacionInscripcion = p.FechaDeFinalizacionInscripcion,
                            FechaDeInicioDuracion = p.FechaDeInicioDuracion,
                            FechaDeFinalizacionDuracion = p.FechaDeFinalizacionDuracion,
                            LimiteCupo = p.LimiteCupo,
                            CupoActual = p.CupoActual,
                            EdicionEspecial = p.EdicionEspecial,
                            PreInscripcion = p.PreInscripcion,
                            AprobadoPor = p.AprobadoPor,
                            CATCursosId = p.CATCursosId,
                            CATCursos = p.CATCursos,
                            Year = p.Year,
                        }
                    );
                }
                return Result<List<Response>>.Success(response);

            }
        }
    }
}
