/*
 * Integration tests that drive the enrolment API over HTTP as an admin and as students, seed rows
 * directly through Factory.Db, and then check both the database and the Moodle state read back
 * through MoodleState. Student and Course build the actors, and PreEnrol writes the pending
 * inscription that the Approve endpoint later decides. The Moodle helpers create users and grades
 * at Factory.StandInsUrl and query the recorded users, enrolments and unenrolments. The student's
 * DPI is the link between both sides: it is the API user name, the Moodle username and the key for
 * diplomas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Domain;
using static Tests.CourseTests;

namespace Tests
{
    /// <summary>Enrolment approval and cancellation, and what a student sees: courses, Moodle grades, documents.</summary>
    public class EnrolmentTests : ApiTest
    {
        /// <summary>
        /// The ApiFactory is passed to ApiTest, which exposes it as Factory for HTTP clients and
        /// direct database access.
        /// </summary>
        public EnrolmentTests(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// One shared generator makes DPI collisions between students created in these tests
        /// unlikely.
        /// </summary>
        private static readonly Random Rng = new();

        /// <summary>A signed-in student whose user name is the DPI, with a person record.</summary>
        private async Task<(HttpClient client, string id, string dpi)> Student()
        {
            // NextInt64 excludes the upper bound, so every DPI has exactly 13 digits, from
            // 1000000000000 to 9999999999998.
            var dpi = Rng.NextInt64(1_000_000_000_000, 9_999_999_999_999).ToString();
            var client = Factory.CreateClient();
            // The email is derived from the DPI so each registration is unique, and the user name
            // is the DPI so Moodle lookups by username find this student.
            var user = await Post(client, "api/account/register", new { displayName = "Estudiante", email = dpi + "@example.org", password = "Pa$$w0rd1", userName = dpi });
            // The token from the registration response makes every later call on this client act
            // as the new student.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", user.GetProperty("token").GetString());
            var id = user.GetProperty("id").GetString();
            // The person row is keyed by the new user id, which is how BornTomorrow finds it again
            // with Find(id).
            Factory.Db(db =>
            {
                // The birth date uses the same yyyy-MM-dd text format that BornTomorrow writes.
                db.SGPersona.Add(new SGPersona { AppUserId = id, DPI = dpi, Nombres = "María", Apellidos = "García", FechaNacimiento = "1990-05-01", Genero = "F", Celular = "55550000" });
                return db.SaveChanges();
            });
            return (client, id, dpi);
        }

        /// <summary>A course with one running edition whose enrolments the returned admin approves.</summary>
        private async Task<(HttpClient admin, string prefix, int courseId, CATEdiciones edition)> Course()
        {
            // The signed-up user's id becomes the edition's approver, and the returned client is
            // the admin that calls Approve.
            var (admin, user) = await SignUp();
            // The prefix must be numeric, because the approval test compares int.Parse(prefix)
            // with the account type code.
            var prefix = Prefix();
            var course = (await CreateCourse(admin, prefix, Unique("Diplomado en Gestión"))).GetProperty("id").GetInt32();
            var edition = await CreateEdition(Factory, admin, course, 1, user.GetProperty("id").GetString());
            return (admin, prefix, course, edition);
        }

        /// <summary>
        /// Inserts the inscription straight into the database, in its default state, so that
        /// Approve has something to decide; the id is read after SaveChanges has assigned it.
        /// </summary>
        private int PreEnrol(string student, int edition, decimal? fee = null) => Factory.Db(db =>
        {
            var inscription = db.CATInscripciones.Add(new CATInscripciones { AppUserId = student, CATEdicionesId = edition, FechaCreacion = DateTime.Now }).Entity;
            // A fee adds a plan row with transaction type 1 for the whole edition, and approval
            // turns that amount into the student's opening balance (350 gives SaldoActual 350).
            if (fee != null) db.CCTPlanCuotas.Add(new CCTPlanCuotas { CATEdicionesId = edition, Monto = fee.Value, CodigoTipoTransaccion = 1 });
            db.SaveChanges();
            return inscription.Id;
        });

        /// <summary>
        /// Calls a Moodle REST function with form-encoded arguments through a separate HttpClient,
        /// because the API client does not reach this host.
        /// </summary>
        private async Task<JsonElement> Moodle(string function, Dictionary<string, string> args)
        {
            var url = $"{Factory.StandInsUrl}/webservice/rest/server.php?wstoken=t&wsfunction={function}&moodlewsrestformat=json";
            var response = await new HttpClient().PostAsync(url, new FormUrlEncodedContent(args));
            return await response.Content.ReadFromJsonAsync<JsonElement>();
        }

        /// <summary>
        /// Creates the Moodle user under the DPI, then records one grade per pair; the course
        /// number passed is an edition id, matching how the API refers to Moodle courses.
        /// </summary>
        private async Task MoodleUser(string dpi, params (int course, decimal grade)[] grades)
        {
            await Moodle("core_user_create_users", new() { ["users[0][username]"] = dpi, ["users[0][firstname]"] = "María" });
            // EnsureSuccessStatusCode makes the test fail at setup if a grade is not stored,
            // rather than later at an assertion.
            foreach (var (course, grade) in grades)
                (await new HttpClient().PostAsJsonAsync(Factory.StandInsUrl + "/moodle/grades", new { username = dpi, courseid = course, grade })).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Single throws if there is no Moodle user with that username or more than one, so a
        /// missing or duplicated sync shows up here.
        /// </summary>
        private static int MoodleId(JsonElement state, string dpi)
            => state.GetProperty("users").EnumerateArray().Single(x => x.GetProperty("username").GetString() == dpi).GetProperty("id").GetInt32();

        /// <summary>
        /// Reads the user's "edad" custom field, which the API fills from SGPersona's birth date
        /// when it creates or updates the Moodle user.
        /// </summary>
        private static string Age(JsonElement state, string dpi) => state.GetProperty("users").EnumerateArray().Single(x => x.GetProperty("username").GetString() == dpi)
            .GetProperty("customfields").EnumerateArray().Single(x => x.GetProperty("type").GetString() == "edad").GetProperty("value").GetString();

        /// <summary>
        /// A birthday falling tomorrow leaves the student one year short of the given count, e.g.
        /// years 30 gives age 29 today, which tests the edge of the age calculation.
        /// </summary>
        private void BornTomorrow(string id, int years) => Factory.Db(db => { db.SGPersona.Find(id).FechaNacimiento = DateTime.Today.AddDays(1).AddYears(-years).ToString("yyyy-MM-dd"); return db.SaveChanges(); });

        /// <summary>
        /// The list is "enrolments" or "unenrolments", and the course id compared is the edition
        /// id.
        /// </summary>
        private static bool Has(JsonElement state, string list, int user, int course)
            => state.GetProperty(list).EnumerateArray().Any(x => x.GetProperty("userid").GetInt32() == user && x.GetProperty("courseid").GetInt32() == course);

        /// <summary>
        /// Two students share one edition, so approval and rejection are checked against the same
        /// seat count.
        /// </summary>
        [Fact]
        public async Task Approving_charges_the_fee_opens_the_account_and_enrols_in_moodle_and_rejecting_frees_the_seat()
        {
            var (admin, prefix, courseId, edition) = await Course();
            var (_, student, dpi) = await Student();
            var (_, other, _) = await Student();
            // The birth date is set before approval because approval sends the age to Moodle; 30
            // gives the expected "29".
            BornTomorrow(student, 30);
            var approved = PreEnrol(student, edition.Id, 350);
            // No fee is given because the rejected request must create no account.
            var rejected = PreEnrol(other, edition.Id);

            // Estado 1 approves and -1 rejects; the approval must come first so its account and
            // movement exist when they are read below.
            await Post(admin, "api/Inscriptions/Approve", new { dto = new { id = approved, estado = 1 } });
            await Post(admin, "api/Inscriptions/Approve", new { dto = new { id = rejected, estado = -1 } });

            var account = Factory.Db(db => db.CCTCuenta.Single(x => x.IdCliente == student));
            // The account number is the edition's CodigoCuenta, its type is the course prefix as a
            // number, and its balance is the full 350 fee.
            Assert.Equal((edition.CodigoCuenta, int.Parse(prefix), 350m), (account.Cuenta, account.CodigoTipoCuenta, account.SaldoActual));
            Assert.Equal(350m, Factory.Db(db => db.CCTMovimiento.Single(x => x.IdCliente == student).Valor));
            Assert.Equal(new[] { 1, -1 }, Factory.Db(db => new[] { db.CATInscripciones.Find(approved).Estado, db.CATInscripciones.Find(rejected).Estado }));
            // The seat count drops by exactly one after one approval and one rejection, so the
            // rejection takes no seat.
            Assert.Equal(edition.CupoActual - 1, Factory.Db(db => db.CATEdiciones.Find(edition.Id).CupoActual));
            var state = await MoodleState(Factory);
            // The Moodle enrolment is looked up with the Moodle user id, while the course side
            // uses the edition id.
            Assert.True(Has(state, "enrolments", MoodleId(state, dpi), edition.Id));
            Assert.Equal("29", Age(state, dpi));

            // Half off the opening of a second edition's account: half of that edition's fee; an existing Moodle user is updated.
            var second = await CreateEdition(Factory, admin, courseId, 2, edition.AprobadoPor);
            var (_, exempt, exemptDpi) = await Student();
            // Creating the Moodle user first makes approval update an existing user rather than
            // create one, and the age check below proves the update happened.
            await MoodleUser(exemptDpi);
            // 40 years with a birthday tomorrow gives the expected age "39".
            BornTomorrow(exempt, 40);
            Factory.Db(db =>
            {
                // The transaction row is saved first so its generated id can be stored in the
                // exemption's Transacciones field.
                var t = db.CCTExoneracionesTransXCursos.Add(new CCTExoneracionesTransXCursos { CATCursosId = courseId, Transacciones = "APERTURA DE CUENTA" }).Entity;
                db.SaveChanges();
                // The exemption is approved (Estado 1) at 50% and is recorded against the first
                // edition, yet it is still applied when the student is approved in the second
                // edition of the same course.
                db.CCTExoneraciones.Add(new CCTExoneraciones { Transacciones = t.Id, UserAlumnoId = exempt, CATEdicionesId = edition.Id, Estado = 1, porcentaje_de_solicitud = 50 });
                return db.SaveChanges();
            });
            // The 200 fee is halved by the 50% exemption, giving the 100 opening balance checked
            // next.
            await Post(admin, "api/Inscriptions/Approve", new { dto = new { id = PreEnrol(exempt, second.Id, 200), estado = 1 } });
            Assert.Equal(100m, Factory.Db(db => db.CCTCuenta.Single(x => x.IdCliente == exempt).SaldoActual));
            Assert.Equal("39", Age(await MoodleState(Factory), exemptDpi));
        }

        /// <summary>
        /// Only 1 and -1 are valid decisions, so 2 is refused.
        /// </summary>
        [Fact]
        public async Task An_enrolment_request_with_an_invalid_state_is_refused()
        {
            var client = await SignedIn();
            // No inscription is created in this test, so the BadRequest and its exact message come
            // from the estado value itself.
            var response = await client.PostAsJsonAsync("api/Inscriptions/Approve", new { dto = new { id = 1, estado = 2 } });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("Valor de solicitud no válido", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Cancelling_an_enrolment_clears_the_account_and_unenrols_in_moodle()
        {
            var (admin, _, _, edition) = await Course();
            var (_, student, dpi) = await Student();
            // Approval with a 200 fee creates the account, the movement and the Moodle enrolment
            // that the cancellation must then undo.
            await Post(admin, "api/Inscriptions/Approve", new { dto = new { id = PreEnrol(student, edition.Id, 200), estado = 1 } });

            // The cancellation names the student by user id and the edition through codigoCursoId.
            var result = await Post(admin, "api/CuentaCorriente/Inscriptions/UnEnrollment", new { suscription = new { appUserId = student, codigoCursoId = edition.Id } });
            Assert.Equal("Se ha cancelado la inscripción del estudiante en el curso dado.", result.GetProperty("message").GetString());
            // Cancellation deletes the inscription as well as the account and its movements,
            // rather than only changing its state.
            Assert.False(Factory.Db(db => db.CCTCuenta.Any(x => x.IdCliente == student) || db.CCTMovimiento.Any(x => x.IdCliente == student) || db.CATInscripciones.Any(x => x.AppUserId == student)));
            var state = await MoodleState(Factory);
            var user = MoodleId(state, dpi);
            Assert.False(Has(state, "enrolments", user, edition.Id));
            // The cancellation must both remove the Moodle enrolment and record an unenrolment for
            // the same user and edition.
            Assert.True(Has(state, "unenrolments", user, edition.Id));

            var again = await admin.PostAsJsonAsync("api/CuentaCorriente/Inscriptions/UnEnrollment", new { suscription = new { appUserId = student, codigoCursoId = edition.Id } });
            // A second cancellation finds nothing left to cancel and answers BadRequest.
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        }

        [Fact]
        public async Task The_student_lists_the_courses_enrolled_in()
        {
            var first = await Course();
            var second = await Course();
            var (client, student, _) = await Student();
            // A student with no inscriptions gets BadRequest instead of an empty list.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/Inscriptions/GetCoursesEnrolled", new { })).StatusCode);
            // The student is pre-enrolled in the second course first and is never approved, so the
            // list counts pending inscriptions.
            PreEnrol(student, second.edition.Id);
            PreEnrol(student, first.edition.Id);

            var courses = await Post(client, "api/Inscriptions/GetCoursesEnrolled", new { });
            // The result comes back first then second, the reverse of the enrolment order, so the
            // order comes from the courses and not from when the student enrolled.
            Assert.Equal(new[] { first.courseId, second.courseId }, courses.EnumerateArray().Select(x => x.GetProperty("id").GetInt32()));
        }

        [Fact]
        public async Task Grades_come_from_moodle_per_edition_with_the_students_document()
        {
            var passed = await Course();
            var failed = await Course();
            var (client, student, dpi) = await Student();
            // Grades are posted per edition id, and the response is keyed by edicionId in the same
            // way.
            await MoodleUser(dpi, (passed.edition.Id, 100m), (failed.edition.Id, 9.5m));
            // Only the passed edition has a document, so urlDoc is checked just for that edition.
            Factory.Db(db => { db.CATDocumentosXEstudiantes.Add(new CATDocumentosXEstudiantes { AppUserId = student, CATEdicionesId = passed.edition.Id, UrlDoc = "diplomas/1.pdf" }); return db.SaveChanges(); });

            var grades = (await Get(client, "api/CATCurso/Grades")).EnumerateArray().ToDictionary(x => x.GetProperty("edicionId").GetInt32());
            // The grade comes back as text without trailing zeros: 100m becomes "100" and 9.5m
            // becomes "9.5".
            Assert.Equal(("100", "diplomas/1.pdf"), (grades[passed.edition.Id].GetProperty("nota").GetString(), grades[passed.edition.Id].GetProperty("urlDoc").GetString()));
            Assert.Equal("9.5", grades[failed.edition.Id].GetProperty("nota").GetString());
        }

        [Fact]
        public async Task Approved_courses_are_those_graded_above_70_in_moodle()
        {
            var passed = await Course();
            var failed = await Course();
            var (client, _, dpi) = await Student();
            // 100 is above the 70 threshold and 9 is below it, so only the first edition counts as
            // approved.
            await MoodleUser(dpi, (passed.edition.Id, 100m), (failed.edition.Id, 9m));

            var approved = (await Get(client, "api/CATCurso/ListApprovedCourses")).EnumerateArray().Select(x => x.GetProperty("edicion").GetInt32()).ToList();
            Assert.Contains(passed.edition.Id, approved);
            Assert.DoesNotContain(failed.edition.Id, approved);

            // A new student who was never created in Moodle gets the error message in the body
            // instead of a list.
            var (stranger, _, _) = await Student();
            var response = await stranger.GetAsync("api/CATCurso/ListApprovedCourses");
            Assert.Equal("Usuario no encontrado en Moodle", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task A_student_sees_their_documents_and_diplomas()
        {
            var first = await Course();
            var second = await Course();
            var (client, student, dpi) = await Student();
            Factory.Db(db =>
            {
                // One document per edition, so each document's codigoEdicion must equal that
                // edition's CodigoCuenta.
                db.CATDocumentosXEstudiantes.AddRange(new CATDocumentosXEstudiantes { AppUserId = student, CATEdicionesId = first.edition.Id, UrlDoc = "docs/a.pdf" },
                    new CATDocumentosXEstudiantes { AppUserId = student, CATEdicionesId = second.edition.Id, UrlDoc = "docs/b.pdf" });
                // The third diploma's DPI has an extra leading zero, so it must not match;
                // diplomas are matched by the exact DPI.
                db.Diplomas.AddRange(new Degree { Dpi = dpi, Url = "diplomas/a.pdf" }, new Degree { Dpi = dpi, Url = "diplomas/b.pdf" }, new Degree { Dpi = "0" + dpi, Url = "x.pdf" });
                return db.SaveChanges();
            });

            var docs = (await Get(client, "api/CATDocumentos/ListDocsXStudent")).EnumerateArray().ToList();
            // Both sides are sorted, so the order in which documents are returned does not matter.
            Assert.Equal(new[] { first.edition.CodigoCuenta, second.edition.CodigoCuenta }.OrderBy(x => x), docs.Select(x => x.GetProperty("codigoEdicion").GetString()).OrderBy(x => x));
            // CUI carries the student's user id, not the DPI, so the server must map the id to the
            // DPI before it matches diplomas.
            var diplomas = await Get(client, $"api/CAT/CATDocumentos/DegreesByUser?CUI={student}");
            Assert.Equal(new[] { "diplomas/a.pdf", "diplomas/b.pdf" }, diplomas.EnumerateArray().Select(x => x.GetProperty("url").GetString()).OrderBy(x => x));
            // A CUI that matches no user gives BadRequest.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/CAT/CATDocumentos/DegreesByUser?CUI=nadie")).StatusCode);
        }
    }
}
