/*
 * Returns the courses a professor teaches in editions that have started and not yet ended, each
 * with a list of every edition of that course. One joined query builds a CourseProfessorDto per
 * assignment row and keeps the rows dated around the current time. A separate query per result row
 * then fills Ediciones. A course appears once per matching assignment, so two current editions of
 * one course with the same professor give two entries.
 */
using System.Threading.Tasks;
using System.Threading;
using System;
using MediatR;
using Persistence;
using System.Collections.Generic;
using System.Linq;
using Application.DTOs;
using Application.Core;
using Domain;
using Microsoft.EntityFrameworkCore;

namespace Application.CATCurso
{
    /// <summary>
    /// Lists the courses whose edition taught by the given professor is running right now, each
    /// with every edition of that course.
    /// </summary>
    public class ListByProfessor
    {
        public class Query : IRequest<Result<List<CourseProfessorDto>>>
        {
            /// <summary>
            /// Compared as text with SGPersonaId through Guid.ToString(), which gives the lowercase
            /// hyphenated form. Stored ids must use exactly that form to match.
            /// </summary>
            public Guid Professor { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<List<CourseProfessorDto>>>
        {
            public readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<CourseProfessorDto>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // Only the given professor's assignments are read; without a Professor value rows
                // from every professor's assignments are returned, a course with two professors
                // once per assignment.
                var currentClasses = await (from c in _context.CATCatedraticos
                                             join d in _context.CATEdiciones
                                              on c.CATEdicionesId equals d.Id
                                             join f in _context.CATCursos
                                             on d.CATCursosId equals f.Id
                                             where request.Professor == Guid.Empty || c.SGPersonaId == request.Professor.ToString()
                                             select new CourseProfessorDto
                                             {
                                                 // EditionId is the assigned edition's id, while Id
                                                 // is the course's id, which the later per-row query
                                                 // uses to find all of that course's editions.
                                                 EditionId = d.Id,
                                                 Id = f.Id,
                                                 CodigoCurso = f.CodigoCurso,
                                                 Nombre = f.Nombre,
                                                 Modalidad = f.Modalidad,
                                                 Current = d.is_active,
                                                 Nivel = f.Nivel,
                                                 StartDate = d.FechaDeInicioDuracion,
                                                 EndDate = d.FechaDeFinalizacionDuracion,
                                                 bannerUrl = f.bannerUrl,
                                                 imageUrl = f.imageUrl,
                                                 EnrollCloses = d.FechaDeFinalizacionInscripcion
                                             })
                                             .Where(w => w.StartDate <= DateTime.Now && w.EndDate >= DateTime.Now).ToListAsync();

                // Only rows whose StartDate is at or before now and whose EndDate is at or after
                // now reach this loop; both ends are inclusive. Each row then gets one synchronous
                // query listing every edition of its course, active or not.
                currentClasses.ForEach(x =>
                {
                    // OrderByDescending on a bool puts active editions first: editions flagged
                    // true, false, true come back as the two active ones and then the inactive
                    // one. The order within each group is not set.
                    x.Ediciones = _context.CATEdiciones
                    .Where(w => w.CATCursosId == x.Id)
                    .Select(s => new EdicionesCurso
                    {
                        Id = s.Id,
                        Numero = s.NumeroEdicion,
                        Current = s.is_active,
                        StartDate = s.FechaDeInicioDuracion
                    })
                    .OrderByDescending(o => o.Current)
                    .ToList();
                });


                return Result<List<CourseProfessorDto>>.Success(currentClasses);
            }
        }
    }
}
