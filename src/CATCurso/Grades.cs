/*
 * Builds the signed-in student's grade list by joining grades from Moodle with local course
 * editions. The handler checks for an active session, the Moodle configuration, a local person
 * record and a Moodle user found by that person's DPI, and returns a failure at the first check
 * that does not pass. It then fetches the student's Moodle grades. For each grade whose courseid
 * matches a CATEdiciones Id, it adds a row with the course name, the grade and any document URL
 * the student has for that edition; grades with no matching edition are skipped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Persistence;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using Application.Core;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Application.Toolbox;
using Application.Interfaces;
using Application.Operaciones;
using Domain;
using Application.ExternalServices;

namespace Application.CATCurso
{
    public class Grades
    {
        /// <summary>
        /// Carries no parameters, because the student is taken from the active session.
        /// </summary>
        public class Query : IRequest<Result<List<GradesJson>>>
        {

        }
        public class Handler : IRequestHandler<Query, Result<List<GradesJson>>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly Moodle _moodle;


            public Handler(DataContext context, IUserAccessor userAccessor, Moodle moodle)
            {
                _context = context;
                _userAccessor = userAccessor;
                _moodle = moodle;
            }

            public async Task<Result<List<GradesJson>>> Handle(Query request, CancellationToken cancellationToken)
            {
                var helper = new SetOperaciones(_context, _userAccessor);
                var toolHelper = new ToolBoxHelper();
                List<GradesJson> jsonResponse = new();
                // Numbers only the rows kept, starting at 1; for grades in courses 5, 9 and 12
                // where 9 has no edition, the rows get Ids 1 and 2.
                int counter = 1;
                var activeSession = helper.userHasActiveSession();

                if (activeSession == null) return Result<List<GradesJson>>.Failure("Debe de tener una sesión activa para realizar esta acción");

                if (!toolHelper.CheckConfMoodle()) return Result<List<GradesJson>>.Failure("Se encontró un error con la configuración de Moodle, contacta al administrador");

                SGPersona? userIdentity = await _context.SGPersona.FirstOrDefaultAsync(x => x.AppUserId == activeSession.Id, cancellationToken);

                if (userIdentity == null) return Result<List<GradesJson>>.Failure("Usuario no encontrado en la plataforma");

                string json = await _moodle.searchUserByDpi(userIdentity.DPI);

                // A result of 0 is the signal for no Moodle user, checked on the next step.
                int UserId = toolHelper.getIdUser(json);

                if (UserId == 0) return Result<List<GradesJson>>.Failure("Usuario no encontrado en Moodle");

                try
                {
                    string jsonResponseMoodle = await _moodle.searchGradesByStudentId(UserId);
                    // Members are resolved at run time, so a missing or non-array grades member
                    // makes the loop setup throw, and the catch below turns that into the
                    // no-courses failure.
                    dynamic dinJson = JsonConvert.DeserializeObject(jsonResponseMoodle);

                    JArray jarr = dinJson.grades;

                    for (int i = 0; i < jarr.Count; i++)
                    {
                        // The Moodle course id is matched against the edition's own Id, not
                        // against a CATCursos key.
                        int courseId = dinJson.grades[i].courseid;

                        // Include loads the parent course so its Nombre can be read; this runs one
                        // query per grade entry.
                        CATEdiciones? edicion = await _context.CATEdiciones.Include(x => x.CATCursos)
                                                            .FirstOrDefaultAsync(x => x.Id == courseId, cancellationToken);

                        if (edicion != null)
                        {
                            // Looks up this user's document for the edition; urlDoc stays null
                            // when none exists.
                            CATDocumentosXEstudiantes? userDoc = await _context.CATDocumentosXEstudiantes.FirstOrDefaultAsync(x => x.AppUserId == activeSession.Id
                                                                                                                            && x.CATEdicionesId == edicion.Id, cancellationToken);

                            jsonResponse.Add(new GradesJson
                            {
                                Id = counter,
                                CodigoEdicion = edicion.CodigoCuenta,
                                Nombre = edicion.CATCursos?.Nombre,
                                Nota = dinJson.grades[i].grade,
                                EdicionId = edicion.Id,
                                urlDoc = userDoc?.UrlDoc
                            });
                            counter++;
                        }
                    }

                    // An empty grades array from Moodle still gives success with an empty list.
                    return Result<List<GradesJson>>.Success(jsonResponse);
                }
                catch (Exception ex) when (ex is not System.Data.Common.DbException && ex is not OperationCanceledException)
                {
                    // Only an answer without grades means no courses; database errors and
                    // cancellation are not hidden.
                    return Result<List<GradesJson>>.Failure("No se encontraron cursos para este usuario");
                }
            }
        }
    }
}
