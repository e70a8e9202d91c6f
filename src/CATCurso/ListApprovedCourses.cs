/*
 * Lists the courses the signed-in user has passed in Moodle. The user must have an active session,
 * the Moodle settings must be valid, and there must be a local person whose DPI equals the
 * username and who has a matching Moodle account. Every Moodle grade above 70 is matched to a
 * local edition by the Moodle course id, and the course of that edition is added to the result.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.ExternalServices;
using Application.Operaciones;
using Application.Toolbox;
using MediatR;
using Newtonsoft.Json;
using Persistence;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Application.Interfaces;
using Domain;


namespace Application.CATCurso
{
    public class ListApprovedCourses
    {
        public class Query : IRequest<Result<List<ApprovedCoursesJson>>>
        {
        }

        public class Handler : IRequestHandler<Query, Result<List<ApprovedCoursesJson>>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly Moodle _moodle;
            private readonly SetOperaciones _operaciones;
            private readonly ToolBoxHelper _helper;
            
            public Handler(IUserAccessor userAccessor ,DataContext context, Moodle moodle)
            {
                _userAccessor = userAccessor;
                _context = context;
                _moodle = moodle;
                // These helpers are created here and not injected, and they share the same context
                // and user accessor.
                _operaciones = new SetOperaciones(context,userAccessor);
                _helper = new ToolBoxHelper();
            }

            public async Task<Result<List<ApprovedCoursesJson>>> Handle(Query request, CancellationToken cancellationToken)
            {   
                List<ApprovedCoursesJson> response = new List<ApprovedCoursesJson>(); 
                // The session check and the Moodle settings check both come before any database
                // query or Moodle call.
                AppUser activeSession = _operaciones.userHasActiveSession();
                if(activeSession == null){
                    return Result<List<ApprovedCoursesJson>>.Failure(
                        "Debe de tener una sesión activa para realizar esta acción"
                    );
                }

                if(!_helper.CheckConfMoodle()){
                    return Result<List<ApprovedCoursesJson>>.Failure(
                        "Se encontró un error con la configuración de Moodle, contacta al administrador"
                    );
                }
                // The login name is expected to be the person's DPI, so the username is matched
                // against that column.
                SGPersona alumno = await _context.SGPersona.FirstOrDefaultAsync(x => x.DPI == activeSession.UserName);
                if(alumno == null )
                    return Result<List<ApprovedCoursesJson>>.Failure(
                        "Usuario no encontrado en la plataforma"
                    ); 
                string resultSearchUserByDpi = await _moodle.searchUserByDpi(alumno.DPI);
                int studentId = _helper.getIdUser(resultSearchUserByDpi);
                // A value of 0 from getIdUser means no Moodle account was found for that DPI.
                if(studentId == 0){
                    return Result<List<ApprovedCoursesJson>>.Failure(
                        "Usuario no encontrado en Moodle"
                    );  
                }

                string resultGradesByStudent = await _moodle.searchGradesByStudentId(studentId);
                dynamic dinJson = JsonConvert.DeserializeObject(resultGradesByStudent);
                // The response has to contain a grades array, and each entry is read for its grade
                // and courseid fields.
                JArray jarr = dinJson.grades;
                for (int i = 0; i < jarr.Count; i++)
                {
                    // The comparison is strict, so a grade of exactly 70 is left out and a grade
                    // of 70.5 is included.
                    if(dinJson.grades[i].grade > 70){
                        int courseId = dinJson.grades[i].courseid;
                        // Moodle's course is the edition, so its id is the edition's id.
                        CATEdiciones _cursos = await _context.CATEdiciones.Where(x => x.Id == courseId).Include(x => x.CATCursos).FirstOrDefaultAsync();
                        // A grade is skipped without any error when no local edition has that id
                        // or when the edition has no course.
                        if(_cursos != null){
                            if(_cursos.CATCursos != null){
                                 response.Add(new ApprovedCoursesJson(){
                                    Id = i,
                                    CodigoCurso = _cursos.CATCursos.CodigoCurso,
                                    Nombre = _cursos.CATCursos.Nombre,
                                    Edicion = _cursos.Id
                                });
                            }
                        }
                    }
                }
                // If no grade passes, the call still succeeds and returns an empty list.
                return Result<List<ApprovedCoursesJson>>.Success(
                    response
                );
            }
        }
    }
}
