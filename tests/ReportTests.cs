/*
 * Seeds courses, editions, users and enrolments straight into the database and checks each report
 * endpoint against them. Edition creates a course with one edition for a year, and Enrol adds an
 * enrolment, creating the user and person the first time a DPI is seen, so one DPI can hold
 * several enrolments. Rows from other tests share the database, so assertions narrow results to
 * the ids made here or to unique names. The grades test also registers users, enrolments and
 * grades through the Moodle web-service URL and a grading endpoint, and the movement test builds
 * its own year, months and payment slips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Domain;

namespace Tests
{
    /// <summary>Enrolment reports over the SQL functions, the grades report and the monthly movement report.</summary>
    public class ReportTests : ApiTest
    {
        public ReportTests(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// Shared by all tests; gives two-digit course prefixes and 13-digit DPIs.
        /// </summary>
        private static readonly Random Rng = new();

        private CATEdiciones Edition(string courseName, int year) => Factory.Db(db =>
        {
            // prefix is 10..99; the course code is the prefix plus -01 and the account code adds
            // -01 and the year's last two digits, so 2011 gives prefix-01-01-11.
            var prefix = Rng.Next(10, 100);
            var course = new CATCursos { CodigoCurso = $"{prefix}-01", Nombre = courseName };
            // The edition starts on February 1 of its year, which the registration report returns
            // as fechaDeInicioDuracion.
            var edition = new CATEdiciones { CATCursos = course, NumeroEdicion = 1, CodigoCuenta = $"{prefix}-01-01-{year % 100:00}", Year = year, FechaDeInicioDuracion = new DateTime(year, 2, 1) };
            db.CATEdiciones.Add(edition);
            db.SaveChanges();
            return edition;
        });

        /// <summary>A person enrolled in the edition on that date; returns the enrolment id.</summary>
        private int Enrol(int edition, DateTime date, string dpi = null, string nombres = "Ana", string apellidos = "López")
        {
            // With no DPI a random 13-digit one is drawn, which always makes a new user; passing
            // an existing DPI reuses that user.
            dpi ??= Rng.NextInt64(1_000_000_000_000, 9_999_999_999_999).ToString();
            return Factory.Db(db =>
            {
                // The DPI doubles as the user name, which is how a repeated DPI finds its user.
                var user = db.Users.FirstOrDefault(x => x.UserName == dpi);
                if (user == null)
                {
                    user = new AppUser { UserName = dpi, Email = dpi + "@example.org", DisplayName = nombres };
                    db.Users.Add(user);
                    db.SGPersona.Add(new SGPersona { AppUserId = user.Id, DPI = dpi, Nombres = nombres, Apellidos = apellidos });
                }
                // Estado 1 is what the report returns as the text "1".
                var inscription = db.CATInscripciones.Add(new CATInscripciones { AppUserId = user.Id, CATEdicionesId = edition, FechaCreacion = date, Estado = 1 }).Entity;
                db.SaveChanges();
                return inscription.Id;
            });
        }

        /// <summary>
        /// Reads an int property, id by default, from each row in order.
        /// </summary>
        private static List<int> Ids(JsonElement rows, string id = "id") => rows.EnumerateArray().Select(x => x.GetProperty(id).GetInt32()).ToList();

        [Fact]
        public async Task The_registration_report_pages_the_enrolments_of_a_year()
        {
            var client = await SignedIn();
            var edition = Edition("Diplomado en Gestión", 2011).Id;
            // Three enrolments in 2011 and one in 2012: with size 2, page 1 holds two and page 2
            // the third, so totalPages is 2 and the concatenated ids equal the three in date
            // order.
            var ids = new[] { Enrol(edition, new DateTime(2011, 1, 3)), Enrol(edition, new DateTime(2011, 2, 3)), Enrol(edition, new DateTime(2011, 3, 3)) };
            Enrol(edition, new DateTime(2012, 1, 3));

            var first = await Post(client, "api/Reports/EnrollmentReport", new { year = 2011, page = 1, size = 2 });
            var second = await Post(client, "api/Reports/EnrollmentReport", new { year = 2011, page = 2, size = 2 });
            Assert.Equal(2, first.GetProperty("totalPages").GetInt32());
            Assert.Equal(ids, Ids(first.GetProperty("records")).Concat(Ids(second.GetProperty("records"))));
            // The first row carries the person's full name, the course name, the edition start
            // date and estado as text.
            var row = first.GetProperty("records")[0];
            Assert.Equal(("Ana López", "Diplomado en Gestión", "2011-02-01", "1"), (row.GetProperty("nombreCompleto").GetString(), row.GetProperty("nombre").GetString(),
                row.GetProperty("fechaDeInicioDuracion").GetString(), row.GetProperty("estado").GetString()));
        }

        [Fact]
        public async Task A_null_year_gives_the_enrolments_of_all_years()
        {
            var client = await SignedIn();
            var edition = Edition("Diplomado en Catastro", 2013).Id;
            var ids = new[] { Enrol(edition, new DateTime(2013, 5, 1)), Enrol(edition, new DateTime(2014, 5, 1)) };

            // A null year gives every year; other tests' rows appear too, so only the intersection
            // with these ids is compared, which also checks their order.
            var all = Ids((await Post(client, "api/Reports/EnrollmentReport", new { year = (int?)null, page = 1, size = 10000 })).GetProperty("records"));
            Assert.Equal(ids, all.Intersect(ids));
        }

        [Fact]
        public async Task The_export_filters_by_text_and_year_newest_first()
        {
            var client = await SignedIn();
            // A unique course name lets the search match only this test's editions.
            var name = "Diplomado " + Guid.NewGuid().ToString("N");
            var edition = Edition(name, 2015).Id;
            var older = Enrol(edition, new DateTime(2015, 1, 1));
            var newer = Enrol(edition, new DateTime(2015, 6, 1));
            Enrol(edition, new DateTime(2016, 1, 1));
            Enrol(Edition("Otro curso", 2015).Id, new DateTime(2015, 3, 1));

            // Filtered by name and 2015, the rows are the June enrolment then the January one; the
            // 2016 one and the other course's are left out.
            var rows = await Post(client, "api/Reports/EnrollmentReportExport", new { search = name, year = 2015 });
            Assert.Equal(new[] { newer, older }, Ids(rows, "enrollmentId"));
            Assert.Equal(name, rows[0].GetProperty("courseName").GetString());
        }

        [Fact]
        public async Task Enrolments_are_found_by_exact_dpi_or_part_of_a_name()
        {
            var client = await SignedIn();
            var edition = Edition("Diplomado en Compras", 2020).Id;
            var surname = "Zárate" + Guid.NewGuid().ToString("N")[..6];
            var dpi = Rng.NextInt64(1_000_000_000_000, 9_999_999_999_999).ToString();
            // The same DPI enrols in two editions, and a third person shares only the surname.
            var first = Enrol(edition, DateTime.Now, dpi, "Berta", surname);
            var second = Enrol(Edition("Diplomado en Auditoría", 2020).Id, DateTime.Now, dpi);
            var other = Enrol(edition, DateTime.Now, null, "Carlos", surname);

            Assert.Equal(new[] { first, second }, Ids(await Get(client, $"api/Reports/EnrollReport?DPI={dpi}"), "enrollmentId").OrderBy(x => x));
            // A DPI matches only in full: twelve of the thirteen digits find nothing.
            Assert.Equal(0, (await Get(client, $"api/Reports/EnrollReport?DPI={dpi[..12]}")).GetArrayLength());
            // A piece of the surname, lower-cased and without its first letter, finds all three
            // enrolments.
            Assert.Equal(new[] { first, second, other }, Ids(await Get(client, $"api/Reports/EnrollReport?FullName={surname.ToLower()[1..]}"), "enrollmentId").OrderBy(x => x));
        }

        [Fact]
        public async Task A_name_that_matches_nobody_gives_an_empty_list()
        {
            var client = await SignedIn();
            Enrol(Edition("Diplomado en Finanzas", 2020).Id, DateTime.Now);
            // A fresh GUID as name matches nobody.
            Assert.Equal(0, (await Get(client, $"api/Reports/EnrollReport?FullName={Guid.NewGuid():N}")).GetArrayLength());
        }

        /// <summary>
        /// Calls a Moodle REST function by name at the factory's URL with form-encoded arguments
        /// and returns the raw body.
        /// </summary>
        private async Task<string> Moodle(string function, Dictionary<string, string> args)
        {
            var url = $"{Factory.StandInsUrl}/webservice/rest/server.php?wstoken=t&wsfunction={function}&moodlewsrestformat=json";
            return await (await new HttpClient().PostAsync(url, new FormUrlEncodedContent(args))).Content.ReadAsStringAsync();
        }

        /// <summary>A Moodle user enrolled in the edition's course; returns the Moodle id.</summary>
        private async Task<int> MoodleStudent(string dpi, int edition)
        {
            // The DPI is the Moodle username; the answer is an array whose first element holds the
            // new id, and the user is then enrolled in the course whose id equals the edition id.
            var user = await Moodle("core_user_create_users", new() { ["users[0][username]"] = dpi, ["users[0][firstname]"] = "Ana" });
            var id = JsonDocument.Parse(user).RootElement[0].GetProperty("id").GetInt32();
            await Moodle("enrol_manual_enrol_users", new() { ["enrolments[0][userid]"] = id.ToString(), ["enrolments[0][courseid]"] = edition.ToString() });
            return id;
        }

        private async Task Grade(int moodleId, CATEdiciones edition, decimal nota, int evalId = 0)
        {
            // dni is the Moodle id padded to 13 digits; prefCurso drops the last eight characters
            // of the account code, so 12-01-01-24 gives 12-. evalId defaults to 0.
            var grade = new { dni = moodleId.ToString("0000000000000"), cursoId = edition.CATCursos.CodigoCurso, anio = edition.Year.ToString(), prefCurso = edition.CodigoCuenta[..^8], evalId, nota };
            (await new HttpClient().PostAsJsonAsync(Factory.StandInsUrl + "/grading/grades", grade)).EnsureSuccessStatusCode();
        }

        [Fact]
        public async Task The_grades_report_keeps_each_enrolments_own_final_grade()
        {
            var client = await SignedIn();
            var edition = Edition("Diplomado en Presupuesto", 2024);
            // Leading digits 2, 3 and 4 keep the three 13-digit DPIs distinct.
            string[] dpis = { "2" + Rng.NextInt64(100_000_000_000, 999_999_999_999), "3" + Rng.NextInt64(100_000_000_000, 999_999_999_999), "4" + Rng.NextInt64(100_000_000_000, 999_999_999_999) };
            var enrolments = dpis.Select(dpi => Enrol(edition.Id, DateTime.Now, dpi)).ToArray();
            var moodle = new List<int>();
            foreach (var dpi in dpis) moodle.Add(await MoodleStudent(dpi, edition.Id));
            // The first student has a final grade; the second also has an evaluation 3 grade of 20
            // that must not replace its 61; the third is graded only on a 2023 edition of the same
            // name, so its 2024 enrolment gets no row.
            await Grade(moodle[0], edition, 85.5m);
            await Grade(moodle[1], edition, 61m);
            await Grade(moodle[1], edition, 20m, evalId: 3);
            await Grade(moodle[2], Edition("Diplomado en Presupuesto", 2023), 70m);

            // Other tests' rows are dropped by enrolment id; nota comes as text, such as 85.5 and
            // 61.
            var rows = (await Post(client, "api/Reports/GradesReport", new { search = "" })).EnumerateArray()
                .Where(x => enrolments.Contains(x.GetProperty("id").GetInt32())).ToDictionary(x => x.GetProperty("id").GetInt32(), x => x.GetProperty("nota").GetString());
            Assert.Equal(new Dictionary<int, string> { [enrolments[0]] = "85.5", [enrolments[1]] = "61" }, rows);
        }

        [Fact]
        public async Task The_movement_report_lists_this_months_paid_receipts_paged_and_whole()
        {
            var client = await SignedIn();
            var course = "Curso " + Guid.NewGuid().ToString("N");
            // One year, this month and next month by name, two persons and four slips for one
            // course: two paid this month, one unpaid this month and one paid next month; only the
            // first two are expected.
            var boletas = Factory.Db(db =>
            {
                var year = new CATAnio { Anio = DateTime.Now.Year };
                var month = new CATMes { Mes = DateTime.Now.ToString("MMMM") };
                var otherMonth = new CATMes { Mes = DateTime.Now.AddMonths(1).ToString("MMMM") };
                // Local function: a new user and an unsaved person for the given month; the
                // SaveChanges below stores everything.
                SGPersona Person(CATMes mes) { var user = new AppUser { UserName = Guid.NewGuid().ToString("N") }; db.Users.Add(user); return new SGPersona { AppUserId = user.Id, Nombres = "Ana", Apellidos = "López", CATAnio = year, CATMes = mes }; }
                var current = Person(month);
                var later = Person(otherMonth);
                var curso = new SGPersonaCurso { CATCurso = new CATCurso { Descripcion = course, Codigo = "12-01" } };
                Boleta Boleta(SGPersona p, bool status) => db.Boletas.Add(new Boleta { NumeroBoleta = Guid.NewGuid().ToString("N"), NumeroTransaccionRecibo = "R-1", Monto = "150.00", FechaPago = "01/01", CATMetodoPagoId = 2, Status = status, SGPersona = p, SGPersonaCurso = curso }).Entity;
                var paid = new[] { Boleta(current, true), Boleta(current, true) };
                Boleta(current, false);
                Boleta(later, true);
                db.SaveChanges();
                // Ids of the two expected slips in insertion order.
                return paid.Select(x => x.Id).ToList();
            });

            // size 1 with page 2 gives the second slip and 2 pages; the unique course name keeps
            // other tests' slips out.
            var page = await Post(client, "api/Reports/MovementReport", new { search = course, page = 2, size = 1 });
            Assert.Equal(2, page.GetProperty("totalPages").GetInt32());
            Assert.Equal(new[] { boletas[1] }, Ids(page.GetProperty("records")));
            var row = page.GetProperty("records")[0];
            Assert.Equal(("Ana López", course, "12-01", 2), (row.GetProperty("nombre").GetString(), row.GetProperty("nombreCurso").GetString(), row.GetProperty("codigoDeCurso").GetString(), row.GetProperty("tipoPago").GetInt32()));

            // The export takes no filter, so it is narrowed by course name here, and its order
            // must match the insertion order.
            var all = (await Post(client, "api/Reports/MovementReportExport", new { })).EnumerateArray().Where(x => x.GetProperty("nombreCurso").GetString() == course);
            Assert.Equal(boletas, all.Select(x => x.GetProperty("id").GetInt32()));
        }
    }
}
