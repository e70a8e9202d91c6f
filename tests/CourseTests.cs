/*
 * Covers the course catalogue, editions, modules and professor assignments through the API, with
 * some fixtures written straight into the database. CreateCourse posts a multipart form with two
 * images. CreateEdition posts an edition whose dates are relative to today and then reads back the
 * saved CATEdiciones row. MoodleState reads the courses that the StandIns Moodle endpoint has been
 * asked to create. The database is shared across the api collection, so course names get a random
 * suffix from Unique and code prefixes come from an atomic counter. Browsing tests also use a
 * random level, so that only their own courses match.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Domain;
using Microsoft.AspNetCore.Identity;

namespace Tests
{
    /// <summary>Catalogue courses, their editions (and the Moodle courses they create), modules and professors.</summary>
    public class CourseTests : ApiTest
    {
        public CourseTests(ApiFactory factory) : base(factory) { }

        private static readonly Random Rng = new();
        /// <summary>
        /// Appends the first 8 hex characters of a new Guid, enough to keep course names distinct,
        /// since a repeated name is refused.
        /// </summary>
        internal static string Unique(string text) => text + " " + Guid.NewGuid().ToString("N")[..8];
        // Course codes start with their two-digit account type.
        // Prefixes 31 and up, which no other test's course codes use.
        private static int _prefix = 30;
        /// <summary>
        /// The atomic increment hands out "31", then "32" and so on, so each caller numbers its
        /// courses under a prefix no other call received in this process.
        /// </summary>
        internal static string Prefix() => System.Threading.Interlocked.Increment(ref _prefix).ToString();

        /// <summary>
        /// Only the prefix is sent as CodigoCurso; the server adds the numbered suffix. Nivel
        /// defaults to 17 and modalidad to Virtual, and the two small byte arrays are sent as PNG
        /// image and banner files.
        /// </summary>
        internal static async Task<JsonElement> CreateCourse(HttpClient client, string prefix, string name, int nivel = 17, string modalidad = "Virtual")
        {
            var form = new MultipartFormDataContent
            {
                { new StringContent(prefix), "cursos.CodigoCurso" }, { new StringContent(name), "cursos.Nombre" },
                { new StringContent(modalidad), "cursos.Modalidad" }, { new StringContent(nivel.ToString()), "cursos.Nivel" },
                { new StringContent("1"), "cursos.Certificacion" },
                { new ByteArrayContent(new byte[] { 1, 2, 3 }), "cursos.image", "portada.png" },
                { new ByteArrayContent(new byte[] { 4, 5, 6 }), "cursos.banner", "banner.png" },
            };
            return await Json(await client.PostAsync("api/CATCurso/Create", form));
        }

        /// <summary>
        /// Dates are relative to startInDays. With the default of -30, registration runs from 40 to
        /// 31 days ago and the course from 30 days ago to 60 days ahead, so the edition is running.
        /// With 100 it starts in the future.
        /// </summary>
        internal static object Edition(int courseId, int number, string user, int startInDays = -30) => new
        {
            catEdiciones = new
            {
                catCursosId = courseId, numeroEdicion = number, year = DateTime.Today.Year, limiteCupo = 30, is_active = true,
                fechaDeInicioInscripcion = DateTime.Today.AddDays(startInDays - 10), fechaDeFinalizacionInscripcion = DateTime.Today.AddDays(startInDays - 1),
                fechaDeInicioDuracion = DateTime.Today.AddDays(startInDays), fechaDeFinalizacionDuracion = DateTime.Today.AddDays(startInDays + 90),
                aprobadoPor = user, catedratico = user
            }
        };

        internal static async Task<CATEdiciones> CreateEdition(ApiFactory factory, HttpClient client, int courseId, int number, string user, int startInDays = -30)
        {
            await Post(client, "api/CATEdicion/Create", Edition(courseId, number, user, startInDays));
            // The create response is not used. The row is found by course and edition number,
            // which the sequence check keeps unique.
            return factory.Db(db => db.CATEdiciones.Single(x => x.CATCursosId == courseId && x.NumeroEdicion == number));
        }

        internal static async Task<JsonElement> MoodleState(ApiFactory factory)
            => await new HttpClient().GetFromJsonAsync<JsonElement>(factory.StandInsUrl + "/moodle/state");

        [Fact]
        public async Task Courses_are_created_with_numbered_codes_and_images_and_updated()
        {
            var client = await SignedIn();
            var prefix = Prefix();
            var first = await CreateCourse(client, prefix, Unique("Diplomado en Gestión Pública"));
            var second = await CreateCourse(client, prefix, Unique("Diplomado en Finanzas"));
            // Reads the numeric suffix of the first code; for example "31-01" gives 1, so the
            // second course must be "31-02", padded to two digits.
            var number = int.Parse(first.GetProperty("codigoCurso").GetString().Split('-')[1]);
            Assert.Equal($"{prefix}-{number + 1:00}", second.GetProperty("codigoCurso").GetString());
            // The stored image paths are built from the assigned code plus "-image" or "-banner"
            // and the uploaded extension.
            Assert.Equal($"cursos/{prefix}-{number:00}-image.png", first.GetProperty("imageUrl").GetString());
            Assert.Equal($"cursos/{prefix}-{number:00}-banner.png", first.GetProperty("bannerUrl").GetString());
            // Suffixes count on past 99, and a code without a hyphen has none.
            Factory.Db(db => { db.CATCursos.AddRange(new CATCursos { CodigoCurso = $"{prefix}-99", Nombre = Unique("Diplomado") }, new CATCursos { CodigoCurso = prefix + "7", Nombre = Unique("Curso") }); return db.SaveChanges(); });
            Assert.Equal($"{prefix}-100", (await CreateCourse(client, prefix, Unique("Diplomado en Riesgos"))).GetProperty("codigoCurso").GetString());
            // Getting 101 after 100 shows the suffixes are compared as numbers. In string order
            // "99" sorts above "100", which would give 100 again.
            Assert.Equal($"{prefix}-101", (await CreateCourse(client, prefix, Unique("Diplomado en Seguros"))).GetProperty("codigoCurso").GetString());

            var id = second.GetProperty("id").GetInt32();
            // The update form carries no image fields, and the assertion below expects the
            // existing imageUrl to be kept.
            var update = new MultipartFormDataContent
            {
                { new StringContent(id.ToString()), "cursos.Id" }, { new StringContent(second.GetProperty("codigoCurso").GetString()), "cursos.CodigoCurso" },
                { new StringContent("Diplomado en Finanzas Públicas"), "cursos.Nombre" }, { new StringContent("Presencial"), "cursos.Modalidad" },
            };
            var updated = await Json(await client.PostAsync("api/CATCurso/Update", update));
            Assert.Equal("Presencial", updated.GetProperty("modalidad").GetString());
            Assert.Equal(second.GetProperty("imageUrl").GetString(), updated.GetProperty("imageUrl").GetString());

            // The CreateCourse endpoint keeps the full code it is given instead of numbering it,
            // and its fields use the CATCursos prefix.
            var plain = await Json(await client.PostAsync("api/CATCurso/CreateCourse", new MultipartFormDataContent
            {
                { new StringContent("90-01"), "CATCursos.CodigoCurso" }, { new StringContent(Unique("Curso libre")), "CATCursos.Nombre" },
            }));
            Assert.Equal("90-01", plain.GetProperty("codigoCurso").GetString());
        }

        [Fact]
        public async Task A_course_name_that_already_exists_is_refused()
        {
            var client = await SignedIn();
            var name = Unique("Diplomado en Auditoría");
            await CreateCourse(client, Prefix(), name);
            // A different prefix with the same name is still refused, so the duplicate check is on
            // the name.
            var response = await client.PostAsync("api/CATCurso/Create", new MultipartFormDataContent
            {
                { new StringContent(Prefix()), "cursos.CodigoCurso" }, { new StringContent(name), "cursos.Nombre" },
            });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("Ya se encuentra un curso guardado con la misma informacion", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task The_catalogue_is_browsed_by_modality_level_and_delegation()
        {
            var (client, user) = await SignUp();
            var userId = user.GetProperty("id").GetString();
            // An SGPersona for the user supplies the name that the filtered listing shows as the
            // edition's catedratico. The DPI is cut from the id only to fill 13 characters.
            Factory.Db(db => { db.SGPersona.Add(new SGPersona { AppUserId = userId, DPI = userId[..13], Nombres = "Ana", Apellidos = "López" }); return db.SaveChanges(); });
            // A random level doubles as the CodigoDireccion filter, so ListByCategory sees only
            // this test's two courses.
            var nivel = Rng.Next(1000, 100000);
            var virtualCourse = (await CreateCourse(client, Prefix(), Unique("Virtual"), nivel)).GetProperty("id").GetInt32();
            var presencial = (await CreateCourse(client, Prefix(), Unique("Presencial"), nivel, "Presencial")).GetProperty("id").GetInt32();
            var edition = await CreateEdition(Factory, client, virtualCourse, 1, userId);

            var page = await Get(client, "api/CATCurso/List?PageNumber=1&Size=1000&TypeMod=Presencial");
            var ids = page.GetProperty("records").EnumerateArray().Select(x => x.GetProperty("id").GetInt32()).ToList();
            Assert.Contains(presencial, ids);
            Assert.DoesNotContain(virtualCourse, ids);
            Assert.Equal(2, (await Get(client, $"api/CATCurso/ListByCategory?CodigoDireccion={nivel}")).GetArrayLength());

            // With Delegacion=1 each course carries its edition in an editions object, showing the
            // professor's first and last names joined by a space.
            var filtered = await Get(client, $"api/CATCurso/ListByCategoryFilter?CodigoDireccion={nivel}&Delegacion=1");
            var withEdition = filtered.EnumerateArray().Single(x => x.GetProperty("id").GetInt32() == virtualCourse).GetProperty("editions");
            Assert.Equal("Ana López", withEdition.GetProperty("catedratico").GetString());
            Assert.Equal(edition.CodigoCuenta, withEdition.GetProperty("codigoCuenta").GetString());

            var editions = await Get(client, "api/CATCurso/ListCourses");
            Assert.Contains(editions.EnumerateArray(), x => x.GetProperty("codigoCuenta").GetString() == edition.CodigoCuenta);
            // With no Student parameter the list includes courses without editions. With Student
            // set it returns only the courses whose editions that user is enrolled in.
            var mine = (await Get(client, "api/CAT/CATCursos/ListMyCourses")).EnumerateArray().ToList();
            Assert.Equal(edition.CodigoCuenta, mine.Single(x => x.GetProperty("id").GetInt32() == virtualCourse).GetProperty("editions").GetProperty("codigoCuenta").GetString());
            Assert.Contains(mine, x => x.GetProperty("id").GetInt32() == presencial);
            Factory.Db(db => { db.CATInscripciones.Add(new CATInscripciones { AppUserId = userId, CATEdicionesId = edition.Id, FechaCreacion = DateTime.Now }); return db.SaveChanges(); });
            var enrolled = await Get(client, $"api/CAT/CATCursos/ListMyCourses?Student={userId}");
            Assert.Equal(virtualCourse, Assert.Single(enrolled.EnumerateArray()).GetProperty("id").GetInt32());
        }

        [Fact]
        public async Task Running_courses_are_listed_with_all_their_editions()
        {
            var (client, user) = await SignUp();
            var userId = user.GetProperty("id").GetString();
            var course = (await CreateCourse(client, Prefix(), Unique("Diplomado en Catastro"))).GetProperty("id").GetInt32();
            var running = await CreateEdition(Factory, client, course, 1, userId);
            // One edition started 30 days ago and the other starts in 100 days, so only the first
            // is running today.
            var future = await CreateEdition(Factory, client, course, 2, userId, startInDays: 100);

            var rows = (await Get(client, "api/CATCurso/ListByProfessor")).EnumerateArray().Where(x => x.GetProperty("id").GetInt32() == course).ToList();
            // ListByProfessor gives one row per running course, with editionId set to the running
            // edition, while ediciones still lists both editions of the course.
            Assert.Equal(running.Id, Assert.Single(rows).GetProperty("editionId").GetInt32());
            var editions = rows[0].GetProperty("ediciones").EnumerateArray().Select(x => x.GetProperty("id").GetInt32()).ToList();
            Assert.Equal(new[] { running.Id, future.Id }.OrderBy(x => x), editions.OrderBy(x => x));
            Assert.Single((await Get(client, $"api/CATCurso/ListByProfessor?Professor={userId}")).EnumerateArray(), x => x.GetProperty("id").GetInt32() == course);
            // A random professor id matches no edition, so the course must not appear.
            Assert.DoesNotContain((await Get(client, $"api/CATCurso/ListByProfessor?Professor={Guid.NewGuid()}")).EnumerateArray(), x => x.GetProperty("id").GetInt32() == course);
        }

        [Fact]
        public async Task Editions_are_numbered_coded_created_in_moodle_linked_to_the_professor_and_managed()
        {
            var (client, user) = await SignUp();
            var userId = user.GetProperty("id").GetString();
            var course = await CreateCourse(client, Prefix(), Unique("Diplomado en Compras"));
            var courseId = course.GetProperty("id").GetInt32();
            var code = course.GetProperty("codigoCurso").GetString();
            var first = await CreateEdition(Factory, client, courseId, 1, userId);
            var second = await CreateEdition(Factory, client, courseId, 2, userId);

            // Account codes end in the two-digit year: a course coded 31-01 has a first edition
            // coded 31-01-01-yy.
            var yy = (DateTime.Today.Year % 100).ToString("00");
            Assert.Equal($"{code}-01-{yy}", first.CodigoCuenta);
            Assert.Equal($"{code}-02-{yy}", second.CodigoCuenta);
            var moodleCourses = (await MoodleState(Factory)).GetProperty("courses").EnumerateArray().Select(x => x.GetProperty("fullname").GetString()).ToList();
            // The Moodle full name is the course name followed by the Roman edition number and
            // EDICION.
            Assert.Contains(course.GetProperty("nombre").GetString() + " I EDICION", moodleCourses);
            Assert.Contains(course.GetProperty("nombre").GetString() + " II EDICION", moodleCourses);
            Assert.True(Factory.Db(db => db.CATCatedraticos.Any(x => x.CATEdicionesId == second.Id && x.SGPersonaId == userId)));
            // Creating an edition also writes two CATFechaProceso rows for it.
            Assert.Equal(2, Factory.Db(db => db.CATFechaProceso.Count(x => x.CATEdicionesId == first.Id)));

            Assert.Contains((await Get(client, "api/CATEdicion/List")).EnumerateArray(), x => x.GetProperty("id").GetInt32() == second.Id);
            // The edit repeats the key fields together with the ones being changed.
            await Post(client, "api/CATEdicion/Edit", new { catEdiciones = new { id = second.Id, catCursosId = courseId, numeroEdicion = 2, codigoCuenta = second.CodigoCuenta, year = second.Year, limiteCupo = 12, fechaDeInicioInscripcion = DateTime.Today } });
            Assert.Equal(12, (await Get(client, $"api/CATEdicion/Details?Id={second.Id}")).GetProperty("limiteCupo").GetInt32());
            var teacher = Guid.NewGuid().ToString();
            await Post(client, "api/CATEdicion/Edit", new { catEdiciones = new { id = second.Id, catCursosId = courseId, numeroEdicion = 2, codigoCuenta = second.CodigoCuenta, year = second.Year, catedratico = teacher } });
            // Setting catedratico on edit replaces the edition's professor links, leaving only the
            // new id.
            Assert.Equal(new[] { teacher }, Factory.Db(db => db.CATCatedraticos.Where(x => x.CATEdicionesId == second.Id).Select(x => x.SGPersonaId).ToArray()));
            await Post(client, "api/CATEdicion/Delete", new { id = second.Id });
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/CATEdicion/Details?Id={second.Id}")).StatusCode);
        }

        [Fact]
        public async Task An_edition_number_out_of_sequence_is_refused()
        {
            var (client, user) = await SignUp();
            var userId = user.GetProperty("id").GetString();
            var course = (await CreateCourse(client, Prefix(), Unique("Diplomado en Tesorería"))).GetProperty("id").GetInt32();
            await CreateEdition(Factory, client, course, 1, userId);
            // Asking for edition 3 after edition 1 skips 2, so the sequence check refuses it.
            var response = await client.PostAsJsonAsync("api/CATEdicion/Create", Edition(course, 3, userId));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("El número de la edición no cumple con la secuencia de ediciones guardadas", await response.Content.ReadAsStringAsync());
            // A failure after the edition's first save leaves no edition behind.
            var leveled = Factory.Db(db => { var c = db.CATCursos.Add(new CATCursos { CodigoCurso = Prefix() + "-01", Nombre = Unique("Diplomado en Protocolo"), Nivel = "Avanzado" }).Entity; db.SaveChanges(); return c; });
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/CATEdicion/Create", Edition(leveled.Id, 1, userId))).StatusCode);
            Assert.False(Factory.Db(db => db.CATEdiciones.Any(x => x.CATCursosId == leveled.Id)));
        }

        [Fact]
        public async Task Edition_summaries_give_codes_and_date_ranges()
        {
            var (client, user) = await SignUp();
            var userId = user.GetProperty("id").GetString();
            var course = await CreateCourse(client, Prefix(), Unique("Diplomado en Archivo"));
            var courseId = course.GetProperty("id").GetInt32();
            var first = await CreateEdition(Factory, client, courseId, 1, userId);
            var second = await CreateEdition(Factory, client, courseId, 2, userId);

            // The CodigoCurso parameter takes the course's numeric id, not its code.
            Assert.Equal(2, (await Get(client, $"api/CAT_Ediciones/List?CodigoCurso={courseId}")).GetArrayLength());
            var detailed = Assert.Single((await Get(client, $"api/CAT_Ediciones/IndividualDetailed?CodigoCuenta={second.CodigoCuenta}")).EnumerateArray());
            // The fechas text joins the start and end of the course period as dd/MM/yyyy.
            Assert.Equal($"Del {second.FechaDeInicioDuracion:dd/MM/yyyy} al {second.FechaDeFinalizacionDuracion:dd/MM/yyyy}", detailed.GetProperty("fechas").GetString());
            var ofYear = (await Get(client, "api/CAT_Ediciones/IndividualDetailedList")).EnumerateArray().Select(x => x.GetProperty("codigo").GetString()).ToList();
            Assert.Contains(first.CodigoCuenta, ofYear);
            var byCourse = (await Get(client, $"api/CAT/CATEdiciones/ListXcourse?CATCursosId={courseId}")).EnumerateArray().ToList();
            Assert.Equal(2, byCourse.Count);
            Assert.All(byCourse, x => Assert.Equal(course.GetProperty("nombre").GetString(), x.GetProperty("catCursos").GetProperty("nombre").GetString()));
        }

        [Fact]
        public async Task Modules_are_created_listed_edited_and_deleted()
        {
            var client = await SignedIn();
            var course = (await CreateCourse(client, Prefix(), Unique("Diplomado en Planificación"))).GetProperty("id").GetInt32();
            await Post(client, "api/CATModulo/Create", new { catModulos = new { tema = "Introducción", modulo = "Módulo I", catCursosId = course } });
            await Post(client, "api/CATModulo/Create", new { catModulos = new { tema = "Presupuesto", modulo = "Módulo II", catCursosId = course } });
            // An empty tema is refused, so only two modules exist for the course.
            var empty = await client.PostAsJsonAsync("api/CATModulo/Create", new { catModulos = new { tema = "", modulo = "Módulo III", catCursosId = course } });
            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);

            var modules = (await Get(client, "api/CATModulo/List")).EnumerateArray().Where(x => x.GetProperty("catCursosId").GetInt32() == course).ToList();
            Assert.Equal(2, modules.Count);
            var id = modules.Single(x => x.GetProperty("modulo").GetString() == "Módulo II").GetProperty("id").GetInt32();
            // Edit takes the module id beside the catModulos object, not inside it.
            await Post(client, "api/CATModulo/Edit", new { id, catModulos = new { tema = "Marco legal", modulo = "Módulo II" } });
            Assert.Equal("Marco legal", (await Get(client, $"api/CATModulo/Details?Id={id}")).GetProperty("tema").GetString());
            await Post(client, "api/CATModulo/Delete", new { id });
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/CATModulo/Details?Id={id}")).StatusCode);
        }

        [Fact]
        public async Task Professors_are_assigned_to_editions_and_listed_with_their_courses()
        {
            var client = await SignedIn();
            var (_, professor) = await SignUp();
            var professorId = professor.GetProperty("id").GetString();
            // A random 13-digit CUI makes the List?CUI filter match only this professor.
            var cui = Rng.NextInt64(1_000_000_000_000, 9_999_999_999_999).ToString();
            var courseName = Unique("Diplomado en Docencia");
            var course = (await CreateCourse(client, Prefix(), courseName)).GetProperty("id").GetInt32();
            Factory.Db(db =>
            {
                // The role is created only if no earlier test made it, since the Identity tables
                // are shared.
                var role = db.Roles.FirstOrDefault(x => x.Name == "Catedratico") ?? db.Roles.Add(new IdentityRole("Catedratico") { NormalizedName = "CATEDRATICO" }).Entity;
                db.UserRoles.Add(new IdentityUserRole<string> { RoleId = role.Id, UserId = professorId });
                var user = db.Users.Single(x => x.Id == professorId);
                (user.CUI, user.FirstName, user.LastName) = (cui, "Ana", "López");
                db.usersCourses.Add(new UsersCourses { UserId = professorId, CATCursosId = course });
                return db.SaveChanges();
            });

            await Post(client, "api/CATCatedraticos/Create", new { catCursoId = 7, sgPersonaId = professorId });
            // An identical second assignment is refused with the duplicate message.
            var again = await client.PostAsJsonAsync("api/CATCatedraticos/Create", new { catCursoId = 7, sgPersonaId = professorId });
            Assert.Equal("Ya existe un registro con estos datos", await again.Content.ReadAsStringAsync());

            var list = await Get(client, $"api/CATCatedraticos/List?CUI={cui}");
            // The CUI filter returns one record. fullName comes from the user's FirstName and
            // LastName, and curso from the usersCourses link seeded above.
            var row = Assert.Single(list.GetProperty("records").EnumerateArray());
            Assert.Equal("Ana López", row.GetProperty("fullName").GetString());
            Assert.Equal(courseName, row.GetProperty("curso").GetString());
        }
    }
}
