using Application.Core;
using Application.DTOs;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CAT.CATCursos
{
    public class ListMyCourses
    {
        public class Query : IRequest<Result<List<LstCoursesDto>>>
        {
            public string Student { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<List<LstCoursesDto>>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }
            public async Task<Result<List<LstCoursesDto>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // This projection is translated into a single SQL query, with the Delegacion and
                // payment lookups as correlated subqueries. Delegacion is the Clave of the
                // delegation row whose Id equals the course's Certificacion, or null if there
                // is none. FechaPago, Honorarios and TipoPago come from a non-deleted
                // CATSolicitudAsignacionDocentes row for the course and fall back to their
                // defaults when there is none. With a Student value only the courses with an
                // edition that student is enrolled in are listed.
                List<LstCoursesDto> cursos = await _context.CATCursos.Where(a => request.Student == null || _context.CATInscripciones.Any(i => i.AppUserId == request.Student && i.CATEdiciones.CATCursosId == a.Id)).Select(a => new LstCoursesDto
                {
                    Id = a.Id,
                    Nombre = a.Nombre,
                    Modalidad = a.Modalidad,
                    ImageUrl = a.imageUrl,
                    Nivel = a.Nivel,
                    Delegacion = _context.Delegaciones.Where(x=>x.Id == a.Certificacion).Select(x=>x.Clave).FirstOrDefault(),
                    Contacto = a.Contacto,
                    is_active = a.is_active,
                    ImageCertificateUrl = a.ImageCertificateUrl,
                    Description = a.Description,
                    FechaPago = _context.CATSolicitudAsignacionDocentes.Where(t=>t.CATCursosId == a.Id && t.IsDeleted == false).Select(t => t.FechaPago).FirstOrDefault(),
                    Honorarios = _context.CATSolicitudAsignacionDocentes.Where(t => t.CATCursosId == a.Id && t.IsDeleted == false).Select(t => t.Honorarios).FirstOrDefault(),
                    TipoPago = _context.CATSolicitudAsignacionDocentes.Where(t => t.CATCursosId == a.Id && t.IsDeleted == false).Select(t => t.TipoPago).FirstOrDefault(),
                    CATCursosId = a.Id,
                    CatEmpresasServicioAdministradorId = a.CATEmpresasServicioAdministradorId,
                    fechaLimitePago = a.fechaLimitePago,
                    CostoIVA = a.CostoIVA,
                    Vendible = a.Vendible
                }).ToListAsync();
                // Each course's edition is loaded after the course list is materialised, since it
                // copies values already held in memory (Nombre, Contacto, Delegacion). This runs
                // one synchronous query per course. Editions is null when a course has no edition.
                // Without an ordering, which edition is returned when there are several is up to
                // the database; with a Student value it is one the student is enrolled in.
                foreach (var x in cursos)
                {
                    x.Editions = _context.CATEdiciones.Where(a => a.CATCursosId == x.Id && (request.Student == null || _context.CATInscripciones.Any(i => i.AppUserId == request.Student && i.CATEdicionesId == a.Id))).Select(a => new LstCourseEditions
                    {
                        Id = a.Id,
                        InCourse = a.is_active,
                        AprobadoPor = a.AprobadoPor,
                        CATCursosId = a.CATCursosId,
                        Catedratico = a.Catedratico,
                        Certificacion = x.Delegacion,
                        CodigoCuenta = a.CodigoCuenta,
                        CodigoCurso = a.CodigoCuenta,
                        Competencias = string.Empty,
                        Contacto = x.Contacto,
                        Contenido = string.Empty,
                        QtyEnrollments = a.CupoActual,
                        NombreCurso = x.Nombre,
                        Modalidad = x.Modalidad,
                        ImageUrl = x.ImageUrl,
                        Nivel = x.Nivel,
                    }).FirstOrDefault();
                }
                // An empty course table gives a successful result with an empty list, not a
                // failure.
                return Result<List<LstCoursesDto>>.Success(cursos);
            }
        }
    }
}
