/*
 * Lists the courses that match a level and a certification, each with data from its active
 * editions. One query loads the matching CATCursos rows. Then each course runs a further query for
 * its active CATEdiciones, and each edition runs one query to find a professor and another to
 * count enrollments. The number of round trips therefore grows with courses times editions. The
 * result has one entry per matching course in query order, including courses with no active
 * edition.
 */
using System.Threading.Tasks;
using System.Threading;
using System;
using MediatR;
using Persistence;
using System.Collections.Generic;
using Domain;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Application.DTOs;
using Application.Core;
using Application.Interfaces;

namespace Application.CATCurso
{
    public class ListByCategoryFilter
    {
        public class Query : IRequest<Result<List<LstCoursesDto>>>
        {
            public int CodigoDireccion { get; set; }
            /// <summary>
            /// Compared with CATCursos.Certificacion; it stays 1 when the caller does not set it.
            /// </summary>
            public int Delegacion { get; set; } = 1;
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
                List<LstCoursesDto> lstCourses = new List<LstCoursesDto>();
                List<CATCursos> lstCATCursos = new List<CATCursos>();

                // Nivel is a text column, so the integer code is compared as a string:
                // CodigoDireccion 3 matches Nivel "3" but not "03".
                lstCATCursos = await _context.CATCursos.Where(x => x.Nivel == request.CodigoDireccion.ToString() && x.Certificacion == request.Delegacion).ToListAsync();
                lstCATCursos.ForEach(x =>
                {
                    LstCoursesDto temp = new LstCoursesDto
                    {
                        Id = x.Id,
                        CodigoCurso = x.CodigoCurso,
                        Nombre = x.Nombre,
                        Modalidad = x.Modalidad,
                        Contacto = x.Contacto,
                        ImageUrl = x.imageUrl,
                        Nivel = x.Nivel,
                        Delegacion = x.Certificacion
                    };

                    // Runs synchronously inside the ForEach lambda and reads only editions whose
                    // is_active is true.
                    List<CATEdiciones> currentEdition = _context.CATEdiciones.Where(w => w.CATCursosId == x.Id && w.is_active == true).ToList();
                    List<LstCourseEditions> classEditions = new List<LstCourseEditions>();

                    currentEdition.ForEach(y =>
                    {
                        // Joins assignments to persons on SGPersonaId = AppUserId and takes the
                        // first match. The query has no ordering, so when an edition has several
                        // professors, which one comes back is not fixed. Null means the edition
                        // has no professor.
                        SGPersona professor = (from a in _context.CATCatedraticos
                                               join b in _context.SGPersona
                                               on a.SGPersonaId equals b.AppUserId
                                               where a.CATEdicionesId == y.Id
                                               select b).FirstOrDefault();


                        // QtyEnrollments counts every CATInscripciones row of the edition.
                        // InCourse is true while the edition's end date is now or later.
                        // Catedratico is "Nombres Apellidos", or empty when no professor was
                        // found.
                        LstCourseEditions mapClass = new LstCourseEditions
                        {
                            Id = y.Id,
                            NumeroEdicion = y.NumeroEdicion,
                            CodigoCuenta = y.CodigoCuenta,
                            FechaDeInicioInscripcion = y.FechaDeInicioInscripcion,
                            FechaDeInicioDuracion = y.FechaDeInicioDuracion,
                            FechaDeFinalizacionInscripcion = y.FechaDeFinalizacionInscripcion,
                            FechaDeFinalizacionDuracion = y.FechaDeFinalizacionDuracion,
                            LimiteCupo = y.LimiteCupo,
                            CupoActual = y.CupoActual,
                            EdicionEspecial = y.EdicionEspecial,
                            PreInscripcion = y.PreInscripcion,
                            AprobadoPor = y.AprobadoPor,
                            CATCursosId = y.CATCursosId,
                            Year = y.Year,
                            is_active = y.is_active,
                            QtyEnrollments = _context.CATInscripciones
                                             .Where(w => w.CATEdicionesId == y.Id)
                                             .Count(),
                            InCourse = (y.FechaDeFinalizacionDuracion >= DateTime.Now) ? true : false,
                            Catedratico = (professor != null) ? professor.Nombres + " " + professor.Apellidos : string.Empty
                        };
                        // Each active edition overwrites Editions, so a course keeps only the last
                        // one in query order. A course with no active edition keeps the default
                        // value of Editions.
                        temp.Editions = mapClass;
                    });
                    lstCourses.Add(temp);
                });
                return Result<List<LstCoursesDto>>.Success(lstCourses);
            }
        }
    }
}
