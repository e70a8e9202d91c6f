/*
 * Tests filing a payment receipt and sending it for signature, the list of lost receipts, and a
 * course's grade table and PDF report. People, editions, receipts, terms, teachers, enrolments and
 * grades are written straight to the database by internal static helpers, which other test classes
 * can reuse. Random DPIs and course codes keep rows from different runs apart. Filing is checked
 * three ways: the HTTP answer, the file written under Factory.DocsDirectory, and the upload list
 * kept by the signing endpoint at Factory.StandInsUrl. A second host, with its signing URL pointed
 * at a path that answers with an error, shows that a failed send leaves the receipt unmarked.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Domain;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;

namespace Tests
{
    /// <summary>Payment receipts sent for signature, lost receipts, and a course's grade report.</summary>
    public class DocumentTests : ApiTest
    {
        public DocumentTests(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// The static helpers share one instance, so successive calls draw different numbers.
        /// </summary>
        private static readonly Random Rng = new();

        internal static string Person(ApiFactory factory, string id, string nombres, string apellidos) => factory.Db(db =>
        {
            // Joins 13 random digits from 0 to 9, so leading zeros can appear. The DPI is returned
            // because tests use it as the CUI and as a folder name.
            var dpi = string.Concat(Enumerable.Range(0, 13).Select(_ => Rng.Next(10)));
            db.SGPersona.Add(new SGPersona { AppUserId = id, DPI = dpi, Nombres = nombres, Apellidos = apellidos, NIT = "1234567", CATDelegacionId = 1 });
            db.SaveChanges();
            return dpi;
        });

        /// <summary>A course with one edition; gives the course id, the edition id and its account.</summary>
        internal static (int curso, int edicion, string cuenta) Edition(ApiFactory factory, string nombre, int trimestre = 0) => factory.Db(db =>
        {
            // Gives codes such as "T4821-01", and the account adds "-25" to make "T4821-01-25".
            // The lost-receipt test strips that suffix with cuenta[..^3] to get the course code
            // back.
            var code = "T" + Rng.Next(1000, 10000) + "-01";
            var edicion = new CATEdiciones
            {
                CATCursos = new CATCursos { CodigoCurso = code, Nombre = nombre, Certificacion = trimestre, is_active = true },
                NumeroEdicion = 1, CodigoCuenta = code + "-25", Year = 2025, is_active = true,
                FechaDeInicioDuracion = new DateTime(2025, 3, 3), FechaDeFinalizacionDuracion = new DateTime(2025, 6, 30)
            };
            db.CATEdiciones.Add(edicion);
            db.SaveChanges();
            return (edicion.CATCursosId, edicion.Id, edicion.CodigoCuenta);
        });

        internal static int Receipt(ApiFactory factory, string idCliente, string cuenta, decimal monto, string url = null) => factory.Db(db =>
        {
            // A null UrlRecibo marks a receipt as not yet signed. Passing a url makes it count as
            // signed: filing is then refused, and it is left off the lost list.
            var recibo = new CCTRecibo { IdCliente = idCliente, Cuenta = cuenta, Monto = monto, FechaEmision = DateTime.Now, Estado = "PAGADO", UrlRecibo = url };
            db.CCTRecibo.Add(recibo);
            db.SaveChanges();
            return recibo.Id_Recibo;
        });

        /// <summary>What the Signbox stand-in has received.</summary>
        internal static async Task<JsonElement[]> Uploads(ApiFactory factory)
        {
            using var client = new HttpClient();
            return await client.GetFromJsonAsync<JsonElement[]>(factory.StandInsUrl + "/signbox/uploads");
        }

        /// <summary>
        /// Sends a multipart form with the PDF as the "File" part, named recibo.pdf, plus the
        /// receipt id, CUI, edition and a fixed course name as text fields.
        /// </summary>
        private static Task<HttpResponseMessage> Catch(HttpClient client, int idRecibo, string cui, string edition, byte[] file) =>
            client.PostAsync("api/CATDocumentos/CatchReceipts", new MultipartFormDataContent
            {
                { new ByteArrayContent(file), "File", "recibo.pdf" }, { new StringContent(idRecibo.ToString()), "IdRecibo" },
                { new StringContent(cui), "CUI" }, { new StringContent(edition), "Edition" }, { new StringContent("Curso"), "CourseName" }
            });

        /// <summary>
        /// Reads the stored receipt URL straight from the database, after the endpoint has or has
        /// not updated it.
        /// </summary>
        private string Url(int idRecibo) => Factory.Db(db => db.CCTRecibo.Find(idRecibo).UrlRecibo);

        [Fact]
        public async Task A_receipt_is_filed_sent_for_signature_and_marked()
        {
            var client = await SignedIn();
            var id = Guid.NewGuid().ToString();
            var dpi = Person(Factory, id, "ANA", "LÓPEZ");
            var (_, _, cuenta) = Edition(Factory, "Gestión Pública");
            var recibo = Receipt(Factory, id, cuenta, 150);
            // ASCII text beginning with a PDF header and ending with the receipt id, so each
            // receipt's bytes differ and can be matched after saving.
            var pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 recibo " + recibo);

            // A signing service that answers an error leaves the receipt unmarked, to be sent again.
            using (var refusing = Factory.WithWebHostBuilder(b => b.UseSetting("Signbox:URLAPI", Factory.StandInsUrl + "/signbox/ausente")
                .ConfigureTestServices(s => s.Remove(s.Single(d => d.ImplementationType == typeof(Application.TimedHostedService))))))
            {
                // This host removes the TimedHostedService registration and sends signing requests
                // to a path that answers with an error.
                var other = refusing.CreateClient();
                // Reuses the signed-in client's Authorization header instead of signing in on the
                // second host.
                other.DefaultRequestHeaders.Authorization = client.DefaultRequestHeaders.Authorization;
                Assert.Equal(HttpStatusCode.BadRequest, (await Catch(other, recibo, dpi, cuenta, pdf)).StatusCode);
                Assert.Null(Url(recibo));
            }

            // The same receipt is sent again on the normal host, which shows that the refused
            // attempt did not block a retry.
            var answer = await Json(await Catch(client, recibo, dpi, cuenta, pdf));

            Assert.False(answer.GetProperty("error").GetBoolean());
            // The uploaded bytes are saved unchanged under
            // DocsDirectory/Recibos/{dpi}/{cuenta}/{recibo}.pdf.
            Assert.Equal(pdf, File.ReadAllBytes(Path.Combine(Factory.DocsDirectory, "Recibos", dpi, cuenta, recibo + ".pdf")));
            // Uploads from all tests share one list, so this receipt's upload is found by the
            // url_out its path ends with. Single requires exactly one such upload.
            var upload = (await Uploads(Factory)).Single(u => u.GetProperty("fields").GetProperty("url_out").GetString().EndsWith($"result/{dpi}/{cuenta}/{recibo}"));
            Assert.Equal(pdf.Length, upload.GetProperty("length").GetInt32());
            // The stored URL is the path relative to the Recibos folder, with the .pdf extension.
            Assert.Equal($"{dpi}/{cuenta}/{recibo}.pdf", Url(recibo));
        }

        [Fact]
        public async Task A_receipt_already_signed_is_refused()
        {
            var client = await SignedIn();
            var id = Guid.NewGuid().ToString();
            var dpi = Person(Factory, id, "LUIS", "PÉREZ");
            var recibo = Receipt(Factory, id, "C-01", 80, "firmado.pdf");
            // The upload count before the call is compared afterwards, to show that the refused
            // receipt was never sent for signature.
            var before = (await Uploads(Factory)).Length;

            var response = await Catch(client, recibo, dpi, "C-01", new byte[] { 1 });

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("El recibo ya se encuentra generado y validado", await response.Content.ReadAsStringAsync());
            Assert.Equal("firmado.pdf", Url(recibo));
            Assert.Equal(before, (await Uploads(Factory)).Length);
        }

        [Fact]
        public async Task An_unknown_receipt_is_refused()
        {
            // No receipt has the id int.MaxValue, so the endpoint must answer "Recibo no
            // encontrado".
            var response = await Catch(await SignedIn(), int.MaxValue, "1", "C-01", new byte[] { 1 });

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("Recibo no encontrado", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Lost_receipts_are_listed_with_payer_and_course()
        {
            var client = await SignedIn();
            var (ana, luis) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
            var dpi = Person(Factory, ana, "ANA", "LÓPEZ");
            Person(Factory, luis, "LUIS", "PÉREZ");
            var (_, _, cuenta) = Edition(Factory, "Auditoría");
            var first = Receipt(Factory, ana, cuenta, 150.5m);
            var second = Receipt(Factory, luis, cuenta, 75);
            var signed = Receipt(Factory, ana, cuenta, 20, "firmado.pdf");

            // The list covers all unsigned receipts in the database, so each expected receipt is
            // picked out by its id.
            var lost = (await Get(client, "api/CAT_Convenios/ListLostInvoices")).EnumerateArray().ToList();

            var invoice = lost.Single(x => x.GetProperty("idRecibo").GetInt32() == first);
            Assert.Equal("ANA LÓPEZ", invoice.GetProperty("nombre").GetString());
            Assert.Equal(dpi, invoice.GetProperty("cui").GetString());
            Assert.Equal("1234567", invoice.GetProperty("nit").GetString());
            Assert.Equal(cuenta, invoice.GetProperty("cuenta").GetString());
            // The fee is the receipt's amount, and 150.5 must come back exactly.
            Assert.Equal(150.5m, invoice.GetProperty("arancel").GetDecimal());
            Assert.Equal("Auditoría", invoice.GetProperty("descripcion").GetString());
            // The code is the course code, which is the account minus its "-25" suffix:
            // "T4821-01-25" gives "T4821-01".
            Assert.Equal(cuenta[..^3], invoice.GetProperty("codigo").GetString());
            Assert.Equal("LUIS PÉREZ", lost.Single(x => x.GetProperty("idRecibo").GetInt32() == second).GetProperty("nombre").GetString());
            Assert.DoesNotContain(lost, x => x.GetProperty("idRecibo").GetInt32() == signed);
        }

        [Fact]
        public async Task A_course_grade_table_and_its_report_as_a_PDF()
        {
            var client = await SignedIn();
            var trimestre = Factory.Db(db =>
            {
                // The term id is set explicitly, from a random value between 1000 and
                // int.MaxValue, and read back after saving.
                var t = new CATTrimestres { Id = Rng.Next(1000, int.MaxValue), Nombre = "Primer trimestre", Year = 2025 };
                db.CATTrimestres.Add(t);
                db.SaveChanges();
                return t.Id;
            });
            var (curso, edicion, _) = Edition(Factory, "Gestión Pública", trimestre);
            var profesor = Guid.NewGuid().ToString();
            Person(Factory, profesor, "CARLOS", "MÉNDEZ");
            Factory.Db(db =>
            {
                db.CATCatedraticos.Add(new CATCatedraticos { CATEdicionesId = edicion, SGPersonaId = profesor });
                return db.SaveChanges();
            });
            foreach (var (nombre, grades) in new[] { ("ANA", new decimal[] { 20, 18, 19, 17, 9, 5 }), ("LUIS", new decimal[] { 15, 12, 14, 10, 8, 3 }) })
            {
                // Each student is a real signed-up user, whose id is then used for the person row
                // and the enrolment.
                var student = (await SignUp()).user.GetProperty("id").GetString();
                Person(Factory, student, nombre, "LÓPEZ");
                Factory.Db(db =>
                {
                    var inscripcion = new CATInscripciones { AppUserId = student, CATEdicionesId = edicion, FechaCreacion = DateTime.Now, Estado = 1, Activo = true };
                    db.CATInscripciones.Add(inscripcion);
                    db.SaveChanges();
                    // A raw positional insert gives the enrolment id, six grades and a timestamp.
                    // ExecuteSqlInterpolated sends the interpolated values as parameters.
                    return db.Database.ExecuteSqlInterpolated($@"INSERT INTO ""StudentsGrades"" VALUES ({inscripcion.Id}, {grades[0]}, {grades[1]}, {grades[2]}, {grades[3]}, {grades[4]}, {grades[5]}, {DateTime.Now})");
                });
            }

            var rows = (await Get(client, "api/CATCurso/ListStudentsGrade?CourseId=" + curso)).EnumerateArray().OrderBy(x => x.GetProperty("firstName").GetString()).ToList();

            Assert.Equal(new[] { "ANA", "LUIS" }, rows.Select(x => x.GetProperty("firstName").GetString()));
            // The totals are the sums of the six grades: 20+18+19+17+9+5 = 88 and 15+12+14+10+8+3
            // = 62.
            Assert.Equal(new[] { 88m, 62m }, rows.Select(x => x.GetProperty("totalSum").GetDecimal()));
            // 88 passes and 62 does not, so the pass mark lies above 62 and at or below 88.
            Assert.Equal(new[] { true, false }, rows.Select(x => x.GetProperty("isApproved").GetBoolean()));
            Assert.All(rows, x => Assert.Equal("CARLOS", x.GetProperty("catedratico_firstName").GetString()));
            // An unknown course gives an empty list, not an error.
            Assert.Empty((await Get(client, "api/CATCurso/ListStudentsGrade?CourseId=0")).EnumerateArray());

            // The endpoint returns the PDF as a base64 JSON string, which GetBytesFromBase64
            // decodes.
            var pdf = (await Get(client, "api/CATCurso/PDFStudentsGrade?CourseId=" + curso)).GetBytesFromBase64();
            // PdfSharp opening the bytes in Import mode shows that they form a readable PDF.
            using var document = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(pdf), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            Assert.True(document.PageCount >= 1);
            Assert.Equal(1, document.PageCount); // the report once, not once per student
        }
    }
}
