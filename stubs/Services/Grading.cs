// Stands in for the grading service that src/Reports/GetGradesReport.cs posts to (setting
// AppSettings:GradesUrl, here /cursos/local/api/operations.php). It takes the form fields function
// (only "Calificaciones"), token (any non-empty one), DNI (the student, zero-padded), CursoID,
// AnioInicioCurso, PrefCurso and EvalID (0 is the final grade), and answers {"response": text}
// with text "EvalID-DNI-grade" for a grade it holds, "EvalID-0-" when it holds none and
// "Error-0-message" for a refused call. Grades live in memory:
// POST /grading/grades {dni, cursoId, anio, prefCurso, evalId, nota} sets one and
// GET /grading/grades lists them.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIns
{
    public class GradingStandIn
    {
        public record Grade(string dni, string cursoId, string anio, string prefCurso, int evalId, decimal nota);

        private readonly object _lock = new();
        private readonly List<Grade> _grades = new();

        public static void Map(WebApplication app)
        {
            var grading = new GradingStandIn();
            app.MapPost("/cursos/local/api/operations.php", async (HttpRequest request) =>
                Results.Json(new { response = grading.Answer(await request.ReadFormAsync()) }));
            app.MapGet("/grading/grades", () => { lock (grading._lock) return Results.Json(grading._grades.ToList()); });
            app.MapPost("/grading/grades", (Grade grade) => grading.Set(grade));
        }

        private IResult Set(Grade grade)
        {
            if (!long.TryParse(grade.dni, out _)) return Results.BadRequest("dni must be a number");
            lock (_lock)
            {
                _grades.RemoveAll(g => Same(g, grade.dni, grade.cursoId, grade.anio, grade.prefCurso, grade.evalId));
                _grades.Add(grade);
            }
            return Results.Ok(grade);
        }

        private string Answer(IFormCollection form)
        {
            if (string.IsNullOrEmpty(form["token"])) return "Error-0-Token no válido";
            if (form["function"] != "Calificaciones") return "Error-0-Función no válida";
            string dni = form["DNI"], evalText = form["EvalID"];
            if (!long.TryParse(dni, out _) || !int.TryParse(evalText, out var evalId)) return "Error-0-Parámetros no válidos";
            lock (_lock)
            {
                var grade = _grades.FirstOrDefault(g => Same(g, dni, form["CursoID"], form["AnioInicioCurso"], form["PrefCurso"], evalId));
                return grade == null ? $"{evalId}-0-" : $"{evalId}-{dni}-{grade.nota.ToString(CultureInfo.InvariantCulture)}";
            }
        }

        private static bool Same(Grade g, string dni, string cursoId, string anio, string prefCurso, int evalId)
            => long.Parse(g.dni) == long.Parse(dni) && g.cursoId == cursoId && g.anio == anio && g.prefCurso == prefCurso && g.evalId == evalId;
    }
}
