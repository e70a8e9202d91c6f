/*
 * Integration tests for fee exemptions: staff create exemption requests, then reject, approve or
 * apply them, and the tests check the stored rows, the account balances and movements, and the
 * detailed lists. Setup seeds a staff member, a student and a course with one account per given
 * balance, plus two allowed transaction sets. Request and Decision build the request bodies by
 * index into that setting, and Requested reads back the created ids in Idcontrol order. A request
 * moves only from pending to rejected or approved and then cannot be decided again; applying it
 * also approves it and discounts the student's account.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Domain;

namespace Tests
{
    /// <summary>Fee exemptions: requests, approval, application to the student's account and the detailed lists.</summary>
    public class ExemptionTests : ApiTest
    {
        /// <summary>
        /// The ApiFactory is passed to ApiTest, which exposes it as Factory.
        /// </summary>
        public ExemptionTests(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// Editions and Accounts are parallel arrays with one entry per balance given to Setup, and
        /// Transactions holds the ids of the two transaction sets in creation order.
        /// </summary>
        private record Setting(HttpClient Staff, string StaffId, string Student, int Course, string Code, int[] Editions, string[] Accounts, int[] Transactions);

        // A signed-in staff member, and a student enrolled in a new course whose exemptions may cover two sets of transactions.
        private async Task<Setting> Setup(params decimal[] balances)
        {
            // The signed-up staff member makes every request, so StaffId is expected as both
            // requester and approver.
            var (staff, user) = await SignUp();
            var staffId = user.GetProperty("id").GetString();
            // Person rows give the names that the detailed lists show, such as "Sara Méndez" and
            // "Luis Pérez".
            Seed.Person(Factory, staffId, "Sara", "Méndez", "1111111110101");
            var student = (await SignUp()).user.GetProperty("id").GetString();
            Seed.Person(Factory, student, "Luis", "Pérez", "3333333330101");
            // The balances are the starting balances of each edition's account; Setup(1000, 800)
            // gives Accounts[0] 1000 and Accounts[1] 800, which the apply test checks.
            var (course, code, editions, accounts) = Seed.Course(Factory, student, "Contabilidad", balances);
            var transactions = Factory.Db(db =>
            {
                // Index 0 covers two transactions joined by a semicolon and index 1 covers only
                // "CUOTA MENSUAL"; some endpoints show the joined form with " , " in place of the
                // semicolon.
                var rows = new[] { "APERTURA DE CUENTA;CUOTA MENSUAL", "CUOTA MENSUAL" }.Select(t => new CCTExoneracionesTransXCursos { CATCursosId = course, Transacciones = t }).ToList();
                db.CCTExoneracionesTransXCursos.AddRange(rows);
                db.SaveChanges();
                // The ids are read after SaveChanges has assigned them.
                return rows.Select(x => x.Id).ToArray();
            });
            return new Setting(staff, staffId, student, course, code, editions, accounts, transactions);
        }

        /// <summary>
        /// Edition and transaction are indexes into the setting, not database ids, so tests can
        /// name "the second edition" without knowing its id.
        /// </summary>
        private static object Request(Setting s, int edition, int transaction, decimal porcentaje) => new
        {
            cctExoneraciones = new { transacciones = s.Transactions[transaction], razon_de_solicitud = "Beca", porcentaje_de_solicitud = porcentaje, userAlumnoId = s.Student, catEdicionesId = s.Editions[edition] }
        };

        /// <summary>
        /// Returns the student's request ids sorted by Idcontrol, which the tests use as creation
        /// order, so index 0 is the first request they created.
        /// </summary>
        private int[] Requested(Setting s) => Factory.Db(db => db.CCTExoneraciones.Where(x => x.UserAlumnoId == s.Student).OrderBy(x => x.Idcontrol).Select(x => x.Idcontrol).ToArray());

        /// <summary>
        /// Estado -1 rejects, 1 approves or applies, and 0 (pending) is always refused; the
        /// percentage defaults to 25.
        /// </summary>
        private static object Decision(int idcontrol, int estado, string comentario = "ok", decimal porcentaje = 25) => new
        {
            cctExoneraciones = new { idcontrol, estado, comentario, porcentaje_de_solicitud = porcentaje }
        };

        [Fact]
        public async Task Exemptions_are_requested_among_the_course_transactions()
        {
            var s = await Setup(1000, 800);
            var choices = (await Get(s.Staff, $"api/CCTExoneracion/ListTransXCurso?CourseId={s.Course}")).EnumerateArray().ToList();
            // The listed transaction sets show the semicolon as " , " and are sorted before
            // comparison.
            Assert.Equal(new[] { "APERTURA DE CUENTA , CUOTA MENSUAL", "CUOTA MENSUAL" }, choices.Select(x => x.GetProperty("transacciones").GetString()).OrderBy(x => x));

            // Two requests on different editions avoid the rule that refuses a second pending
            // request for the same edition.
            await Post(s.Staff, "api/CCTExoneracion/Create", Request(s, 0, 0, 25));
            await Post(s.Staff, "api/CCTExoneracion/Create", Request(s, 1, 1, 50));

            var rows = Factory.Db(db => db.CCTExoneraciones.Where(x => x.UserAlumnoId == s.Student).OrderBy(x => x.Idcontrol).ToList());
            Assert.Equal(new[] { s.Editions[0], s.Editions[1] }, rows.Select(x => x.CATEdicionesId));
            // New requests are pending (Estado 0), record the signed-in staff member as requester
            // and have no approver yet.
            Assert.All(rows, x => Assert.True(x.Estado == 0 && x.solicitado_por == s.StaffId && x.aprobado_por == null));
        }

        [Fact]
        public async Task A_second_pending_request_for_the_same_student_and_edition_is_refused()
        {
            var s = await Setup(1000);
            await Post(s.Staff, "api/CCTExoneracion/Create", Request(s, 0, 0, 25));
            // The duplicate has the same student and edition while the first request is still
            // pending, so it is refused.
            var response = await s.Staff.PostAsJsonAsync("api/CCTExoneracion/Create", Request(s, 0, 0, 25));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("hay una pendiente de aprobacion", await response.Content.ReadAsStringAsync());
            // The refusal stores no second row.
            Assert.Single(Requested(s));
        }

        [Fact]
        public async Task Exemptions_are_rejected_or_approved_once()
        {
            var s = await Setup(1000, 800);
            await Post(s.Staff, "api/CCTExoneracion/Create", Request(s, 0, 0, 25));
            await Post(s.Staff, "api/CCTExoneracion/Create", Request(s, 1, 1, 50));
            var (rejected, approved) = (Requested(s)[0], Requested(s)[1]);

            // Rejecting through Edit also stores the new comment and percentage (20) and records
            // the staff member as approver.
            await Post(s.Staff, "api/CCTExoneracion/Edit", Decision(rejected, -1, "Sin fondos", 20));
            // Approval has its own endpoint, which takes the id and comment rather than a full
            // exemption body.
            await Post(s.Staff, "api/CATExoneraciones/Approve", new { id = approved, comment = "Aprobado por dirección" });

            // After a decision, Edit refuses both a repeat of the same decision and a change of
            // the approved one.
            var again = await s.Staff.PostAsJsonAsync("api/CCTExoneracion/Edit", Decision(rejected, -1));
            Assert.Contains("ya paso por el proceso", await again.Content.ReadAsStringAsync());
            var overturn = await s.Staff.PostAsJsonAsync("api/CCTExoneracion/Edit", Decision(approved, -1));
            Assert.Contains("ya paso por el proceso", await overturn.Content.ReadAsStringAsync());
            // A rejected request cannot be applied, and the Approve endpoint reports it as
            // rejected.
            Assert.Equal(HttpStatusCode.BadRequest, (await s.Staff.PostAsJsonAsync("api/CCTExoneracion/Apply", Decision(rejected, 1))).StatusCode);
            var approveRejected = await s.Staff.PostAsJsonAsync("api/CATExoneraciones/Approve", new { id = rejected, comment = "x" });
            Assert.Contains("ha sido rechazada", await approveRejected.Content.ReadAsStringAsync());

            var rows = Factory.Db(db => db.CCTExoneraciones.Where(x => x.UserAlumnoId == s.Student).OrderBy(x => x.Idcontrol).ToList());
            // The rejected row keeps the values from the first decision only, so the refused later
            // calls changed nothing.
            Assert.Equal((-1, "Sin fondos", 20m, s.StaffId), (rows[0].Estado, rows[0].Comentario, rows[0].porcentaje_de_solicitud, rows[0].aprobado_por));
            Assert.Equal((1, "Aprobado por dirección", s.StaffId), (rows[1].Estado, rows[1].Comentario, rows[1].aprobado_por));
        }

        [Fact]
        public async Task An_exemption_cannot_be_given_the_pending_state()
        {
            var s = await Setup(1000);
            await Post(s.Staff, "api/CCTExoneracion/Create", Request(s, 0, 0, 25));
            foreach (var job in new[] { "Edit", "Apply" })
            {
                var response = await s.Staff.PostAsJsonAsync($"api/CCTExoneracion/{job}", Decision(Requested(s)[0], 0));
                Assert.Equal("No se le puede asignar un estado pendiente a una exoneracion", await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task Applying_an_exemption_discounts_its_percentage_from_the_editions_account_with_a_movement()
        {
            var s = await Setup(1000, 800);
            // The request targets the second edition, whose account starts at 800, at 25%.
            await Post(s.Staff, "api/CCTExoneracion/Create", Request(s, 1, 0, 25));
            var id = Requested(s)[0];

            // Apply approves the request and discounts the account in one call, so no separate
            // approval is needed.
            await Post(s.Staff, "api/CCTExoneracion/Apply", Decision(id, 1));
            var again = await s.Staff.PostAsJsonAsync("api/CCTExoneracion/Apply", Decision(id, 1));
            // Applying twice is refused, so the discount is taken only once.
            Assert.Equal("La exoneracion ya fue aplicada para este usuario", await again.Content.ReadAsStringAsync());

            var balances = Factory.Db(db => db.CCTCuenta.Where(x => x.IdCliente == s.Student).ToDictionary(x => x.Cuenta, x => x.SaldoActual));
            // Only the second edition's account changes: 800 minus 25% of 800 leaves 600, and the
            // first account stays at 1000.
            Assert.Equal((1000m, 600m), (balances[s.Accounts[0]], balances[s.Accounts[1]]));
            var movement = Factory.Db(db => db.CCTMovimiento.Single(x => x.IdCliente == s.Student));
            // The movement records the discounted 200 on that account, with a transaction number
            // built from the course code and the exemption id, e.g. id 7 gives "{Code}-EX7".
            Assert.Equal((s.Accounts[1], 200m, $"{s.Code}-EX{id}", s.StaffId), (movement.Cuenta, movement.Valor, movement.NumeroTransaccion, movement.UsuarioRegistro));
            var applied = Factory.Db(db => db.CCTExoneraciones.Find(id));
            // Applying also sets the approval date.
            Assert.Equal((1, s.StaffId, true), (applied.Estado, applied.aprobado_por, applied.fecha_de_aprobacion != null));

            // The account is found by student and account number, and removing it leaves the next
            // exemption with no account to discount.
            Factory.Db(db => { db.CCTCuenta.Remove(db.CCTCuenta.Find(s.Student, s.Accounts[0])); return db.SaveChanges(); });
            // The new request is for the first edition, so it does not clash with the applied
            // request on the second edition.
            await Post(s.Staff, "api/CCTExoneracion/Create", Request(s, 0, 1, 25));
            // Index 1 is the request just created, since Requested returns ids in Idcontrol order.
            var noAccount = await s.Staff.PostAsJsonAsync("api/CCTExoneracion/Apply", Decision(Requested(s)[1], 1));
            Assert.Equal("Cuenta no encontrada", await noAccount.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Exemptions_are_browsed_in_detail_and_deleted()
        {
            var s = await Setup(1000, 800);
            await Post(s.Staff, "api/CCTExoneracion/Create", Request(s, 0, 0, 25));
            await Post(s.Staff, "api/CCTExoneracion/Create", Request(s, 1, 1, 50));
            var (rejected, pending) = (Requested(s)[0], Requested(s)[1]);
            // One request is rejected and the other left pending, so both state labels appear in
            // the lists.
            await Post(s.Staff, "api/CCTExoneracion/Edit", Decision(rejected, -1, "Sin fondos"));

            // The list is filtered by student because it is not limited to this test's rows.
            var list = (await Get(s.Staff, "api/CCTExoneracion/List")).EnumerateArray().Where(x => x.GetProperty("userAlumnoId").GetString() == s.Student).ToList();
            Assert.Equal(2, list.Count);
            // Each list entry includes its edition and that edition's course, so the course name
            // can be read from it.
            Assert.Equal("Contabilidad", list[0].GetProperty("catEdiciones").GetProperty("catCursos").GetProperty("nombre").GetString());
            // Details returns the requested percentage, 50, for the pending request.
            Assert.Equal(50, (await Get(s.Staff, $"api/CCTExoneracion/Details?Idcontrol={pending}")).GetProperty("porcentaje_de_solicitud").GetDecimal());

            var detailed = (await Get(s.Staff, "api/CCTExoneracion/DetailedExemption")).EnumerateArray()
                .Where(x => new[] { rejected, pending }.Contains(x.GetProperty("idcontrol").GetInt32())).ToList();
            // Rejected requests are labelled "Rechazada" and pending ones "Pendiente".
            Assert.Equal(new[] { "Rechazada", "Pendiente" }, detailed.Select(x => x.GetProperty("estado").GetString()));
            // This list keeps the transaction set in its stored semicolon form, and shows the
            // staff member as approver because she made the rejection.
            Assert.Equal(("Contabilidad", "Luis Pérez", "APERTURA DE CUENTA;CUOTA MENSUAL", "Sara Méndez", "Sara Méndez"), (detailed[0].GetProperty("catCurso").GetString(),
                detailed[0].GetProperty("alumno").GetString(), detailed[0].GetProperty("tipodeTransaccion").GetString(),
                detailed[0].GetProperty("nombreCompletoSolicitadoPor").GetString(), detailed[0].GetProperty("nombreCompletoAprobadopor").GetString()));

            // The list is filtered by the course id passed as Id, and returns entries in the order
            // the requests were created.
            var individual = (await Get(s.Staff, $"api/CCTExoneracion/DetailedIndividualList?Id={s.Course}")).EnumerateArray().ToList();
            Assert.Equal(new[] { (rejected, "Rechazada"), (pending, "Pendiente") }, individual.Select(x => (x.GetProperty("idControl").GetInt32(), x.GetProperty("tipoEstado").GetString())));
            // Unlike DetailedExemption, this list shows the transaction set with " , " in place of
            // the semicolon.
            Assert.Equal(("APERTURA DE CUENTA , CUOTA MENSUAL", "Luis Pérez", "Sara Méndez", s.Course), (individual[0].GetProperty("operacionesDetalle").GetString(),
                individual[0].GetProperty("alumno").GetString(), individual[0].GetProperty("solicitadoPor").GetString(), individual[0].GetProperty("cursoId").GetInt32()));

            // After Delete, Details answers NotFound for the same id, so the row is removed rather
            // than marked.
            await Post(s.Staff, "api/CCTExoneracion/Delete", new { idcontrol = pending });
            Assert.Equal(HttpStatusCode.NotFound, (await s.Staff.GetAsync($"api/CCTExoneracion/Details?Idcontrol={pending}")).StatusCode);
        }
    }
}
