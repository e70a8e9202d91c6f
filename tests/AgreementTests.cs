/*
 * Drives the agreement workflow through the HTTP API and checks both the JSON replies and the rows
 * left in the database through Factory.Db. Most tests build their own course edition with Edition
 * and a fresh random entity with Entity, register agreements through the multipart Create form,
 * and read the stored CATConvenios back, so each test finds its rows by its own entity id. Steps
 * run in a fixed order: quotations and approvals follow an existing agreement, and payments are
 * made after approval. Spreadsheet rows for the bulk import follow the 26-column Header and carry
 * an edition account code and an agreement code.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Domain;
using static Tests.CourseTests;

namespace Tests
{
    /// <summary>Institutional agreements: requests, quotations, attachments, approval, payments and bulk enrolment.</summary>
    public class AgreementTests : ApiTest
    {
        public AgreementTests(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// Shared source for entity ids, record ids and document digits. Ids drawn from [1000,
        /// int.MaxValue) make it unlikely that two tests pick the same value.
        /// </summary>
        private static readonly Random Rng = new();

        /// <summary>An entity (numeric id) with one dependency.</summary>
        private (string entity, int dependency) Entity() => Factory.Db(db =>
        {
            // The id is stored as text, so agreements and accounts of this entity are later
            // matched by comparing against this string.
            var id = Rng.Next(1000, int.MaxValue).ToString();
            db.MELRATRAEntidad.Add(new MELRATRAEntidad { IdEntidad = id, Entidad = "Entidad " + id });
            // Add(...).Entity is the tracked dependency. Its Id is read only after SaveChanges,
            // once the database has assigned it.
            var dependency = db.MELRATRADependencias.Add(new MELRATRADependencia { Dependencia = "Recursos Humanos", MELRATRAEntidadIdEntidad = id }).Entity;
            db.SaveChanges();
            return (id, dependency.Id);
        });

        /// <summary>A signed-in admin and an edition of a new course (one whose id differs from the course's).</summary>
        private async Task<(HttpClient admin, CATEdiciones edition)> Edition()
        {
            var (admin, user) = await SignUp();
            var course = (await CreateCourse(admin, Prefix(), Unique("Diplomado"))).GetProperty("id").GetInt32();
            var first = await CreateEdition(Factory, admin, course, 1, user.GetProperty("id").GetString());
            var second = await CreateEdition(Factory, admin, course, 2, user.GetProperty("id").GetString());
            // If the first edition's id equals the course id, the second edition is used instead.
            // Tests that compare edition.Id or edition.CATCursosId with API output then cannot
            // pass by mixing up the two ids.
            return (admin, first.Id != course ? first : second);
        }

        /// <summary>
        /// Sends the agreement form to Create or Edit as one text part per field, each named
        /// CATConvenios.&lt;Field&gt;. Id 0 is used for a new agreement and an existing id for
        /// Edit. The dates and PagoExoneracion 0 are the same on every call.
        /// </summary>
        private static Task<HttpResponseMessage> PostAgreement(HttpClient client, string action, string entity, int dependency, int edition, int monto, int descuento, int tipo = 1, int participantes = 10, int id = 0)
        {
            var form = new MultipartFormDataContent();
            foreach (var (name, value) in new (string, object)[] { ("Id", id), ("MELRATRAEntidadIdEntidad", entity), ("MELRATRADependencia", dependency), ("CATEdicionesId", edition),
                ("Monto", monto), ("Descuento", descuento), ("TipoConvenio", tipo), ("Participantes", participantes), ("PagoExoneracion", 0),
                ("FechaInicio", "2024-03-01"), ("FechaFinal", "2030-06-30"), ("Descripcion", "Capacitación") })
                form.Add(new StringContent(value.ToString()), "CATConvenios." + name);
            return client.PostAsync("api/CAT_Convenios/" + action, form);
        }

        /// <summary>Registers an agreement and returns it as stored.</summary>
        private async Task<CATConvenios> Agreement(HttpClient client, string entity, int dependency, int edition, int monto, int descuento, int tipo = 1, int participantes = 10)
        {
            await Json(await PostAgreement(client, "Create", entity, dependency, edition, monto, descuento, tipo, participantes));
            // Reads back the newest agreement of this entity by highest Id. Because each test
            // draws its own entity, that row is the one just created. Last() throws if the entity
            // has no agreement.
            return Factory.Db(db => db.CATConvenios.Where(x => x.MELRATRAEntidadIdEntidad == entity).OrderBy(x => x.Id).ToList().Last());
        }

        /// <summary>
        /// Builds the SaveCoti and UpdateCoti body, wrapped in an enquiry object. Here id is 0 for
        /// a new quotation and the quotation's own id for an update, while convenio is the
        /// agreement id.
        /// </summary>
        private static object Quotation(int convenio, string correlativo, int id = 0) => new
        {
            enquiry = new { id, convenio, correlativo, dependencia = "DTI", destinatario = "Lic. Ana López", saludo = "Estimada licenciada:", descripcion = "Curso Excel básico", notas = "Incluye IVA", nombre = "Carlos Pérez", puesto = "Coordinador", archivo = "", startedAt = "2024-03-01", endedAt = "2024-03-31" }
        };

        /// <summary>
        /// Posts a payment wrapped in statusRequest. The n63a value doubles as the CUR suffix, so
        /// 101 gives CUR-101, and the tests later expect it as the movement's accounting document
        /// number.
        /// </summary>
        private static Task<HttpResponseMessage> Pay(HttpClient client, int convenio, int monto, int n63a)
            => client.PostAsJsonAsync("api/CAT_Convenios/ApplyPayment", new { statusRequest = new { convenio, monto, n63A = n63a, numberCUR = "CUR-" + n63a, descriptionCUR = "Abono", generatedCUR = "2024-04-10T00:00:00" } });

        /// <summary>
        /// The reply's message property holds a JSON string whose own message field carries the
        /// text, so the string is parsed a second time.
        /// </summary>
        private static string Message(JsonElement response) => JsonDocument.Parse(response.GetProperty("message").GetString()).RootElement.GetProperty("message").GetString();

        [Fact]
        public async Task Agreement_requests_are_created_updated_read_and_listed()
        {
            var client = await SignedIn();
            var entity = Rng.Next(1000, int.MaxValue);
            // Local builder for the request body. Only the id, the applicant name and the entity
            // vary between calls, and the entity is sent as a string.
            object Request(int id, string name, int ent) => new { solicitud = new { id, nombreSolicitante = name, nombreResponsable = "Ana López", correoResponsable = "ana@example.org", telefonoResponsable = "55551234", descripcion = "Capacitación", melratraEntidad = ent.ToString() } };
            // Create answers with the new request's id as a string in message, which is parsed to
            // an int.
            var first = int.Parse((await Post(client, "api/Create", Request(0, "Municipalidad de Mixco", entity))).GetProperty("message").GetString());
            var second = int.Parse((await Post(client, "api/Create", Request(0, "Municipalidad de Villa Nueva", entity))).GetProperty("message").GetString());
            // entity + 1 cannot overflow because Rng.Next excludes int.MaxValue. It gives a
            // request under another entity, which must stay out of the entity listing.
            var other = int.Parse((await Post(client, "api/Create", Request(0, "Ministerio de Finanzas", entity + 1))).GetProperty("message").GetString());

            await Post(client, "api/Update", Request(first, "Municipalidad de Mixco, zona 1", entity));
            Assert.Equal("Municipalidad de Mixco, zona 1", (await Get(client, $"api/GetEnquiry?Id={first}")).GetProperty("nombreSolicitante").GetString());
            // Id 0 names no stored request, so reading it must give 404.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/GetEnquiry?Id=0")).StatusCode);

            // Two requests for the entity with page size 1 make two pages. Page 1 holds second,
            // the newer request, so the listing runs newest first.
            var byEntity = await Get(client, $"api/ListByEntity?Entity={entity}&Page=1&Size=1");
            Assert.Equal(2, byEntity.GetProperty("totalPages").GetInt32());
            Assert.Equal(second, byEntity.GetProperty("records")[0].GetProperty("id").GetInt32());
            var all = (await Get(client, "api/ListEnquiries")).EnumerateArray().Select(x => x.GetProperty("id").GetInt32()).ToList();
            // The full list and the paginated list are also expected newest first: other, created
            // last, then second. The first request is only checked to be present.
            Assert.Equal(new[] { other, second }, all.Take(2));
            Assert.Contains(first, all);
            var page = await Get(client, "api/ListPaginate?Page=1&Size=2");
            Assert.Equal(new[] { other, second }, page.GetProperty("records").EnumerateArray().Select(x => x.GetProperty("id").GetInt32()));
        }

        [Fact]
        public async Task Quotations_are_saved_move_the_agreement_to_state_3_and_are_read_and_listed()
        {
            var (admin, edition) = await Edition();
            var (entity, dependency) = Entity();
            var first = await Agreement(admin, entity, dependency, edition.Id, 1000, 25);
            var second = await Agreement(admin, entity, dependency, edition.Id, 2000, 50, participantes: 20);

            await Post(admin, "api/SaveCoti", Quotation(first.Id, "COT-1"));
            await Post(admin, "api/SaveCoti", Quotation(second.Id, "COT-2"));
            // Saving a quotation is expected to move its agreement to state 3.
            Assert.Equal(3, Factory.Db(db => db.CATConvenios.Find(first.Id).EstadoConvenio));

            // GetByEnquiry takes the agreement id. GetCoti below takes the quotation id, even
            // though its parameter is named IdEnquiry.
            var quotation = await Get(admin, $"api/GetByEnquiry?IdEnquiry={first.Id}");
            var id = quotation.GetProperty("id").GetInt32();
            await Post(admin, "api/UpdateCoti", Quotation(first.Id, "COT-1-B", id));
            Assert.Equal("COT-1-B", (await Get(admin, $"api/GetCoti?IdEnquiry={id}")).GetProperty("correlativo").GetString());
            // Listing by the second agreement must return only its COT-2 quotation. Single fails
            // if the first agreement's quotation is also listed.
            var list = await Get(admin, $"api/ListCoti?IdConvenio={second.Id}&Page=1&Size=10");
            Assert.Equal("COT-2", list.GetProperty("records").EnumerateArray().Single().GetProperty("correlativo").GetString());
            var all = (await Get(admin, "api/ListAll")).EnumerateArray().Select(x => x.GetProperty("convenio").GetInt32()).ToList();
            Assert.Contains(first.Id, all);
            Assert.Contains(second.Id, all);
        }

        [Fact]
        public async Task A_quotation_for_an_unknown_agreement_is_refused()
        {
            var client = await SignedIn();
            // Agreement id 0 matches no agreement, so the quotation is refused with 400 and a
            // message saying the agreement does not exist.
            var response = await client.PostAsJsonAsync("api/SaveCoti", Quotation(0, "COT-X"));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("El convenio solicitado no existe", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
        }

        [Fact]
        public async Task Uploaded_files_are_kept_under_the_web_root_and_listed_by_record()
        {
            var client = await SignedIn();
            // A random record id keeps this test's files apart from other files listed under the
            // same content type.
            var record = Rng.Next(1000, int.MaxValue);
            // Files are posted as indexed parts StorageContent.Files[i].File, each with a matching
            // Description. All of them are tied to one record id and one content type.
            var form = new MultipartFormDataContent
            {
                { new StringContent(record.ToString()), "StorageContent.Id" }, { new StringContent("CATConvenios"), "StorageContent.ContentType" },
                { new ByteArrayContent(new byte[] { 1, 2, 3 }), "StorageContent.Files[0].File", "carta.pdf" }, { new StringContent("Carta"), "StorageContent.Files[0].Description" },
                { new ByteArrayContent(new byte[] { 4, 5 }), "StorageContent.Files[1].File", "anexo.txt" }, { new StringContent("Anexo"), "StorageContent.Files[1].Description" },
                { new ByteArrayContent(new byte[] { 60, 112, 62 }), "StorageContent.Files[2].File", "aviso.html" }, { new StringContent("Aviso"), "StorageContent.Files[2].Description" },
            };
            await Json(await client.PostAsync("api/SaveStorage", form));

            // Sorting by id restores upload order, so descriptions and byte lengths line up as
            // Carta 3, Anexo 2, Aviso 3.
            var files = (await Get(client, $"api/GetList?Id={record}&ContentType=CATConvenios")).EnumerateArray().OrderBy(x => x.GetProperty("id").GetInt32()).ToList();
            Assert.Equal(new[] { ("Carta", 3L), ("Anexo", 2L), ("Aviso", 3L) }, files.Select(x => (x.GetProperty("descriptionFile").GetString(), x.GetProperty("fileLength").GetInt64())));
            // The stored name keeps the .pdf extension. It is also the path segment under
            // staticfiles/files/CATConvenios/ from which the same three bytes are served back.
            Assert.EndsWith(".pdf", files[0].GetProperty("fileName").GetString());
            var stored = await client.GetByteArrayAsync("staticfiles/files/CATConvenios/" + files[0].GetProperty("fileName").GetString());
            Assert.Equal(new byte[] { 1, 2, 3 }, stored);
            // A page is served as a download, not as a page.
            var page = await client.GetAsync("staticfiles/files/CATConvenios/" + files[2].GetProperty("fileName").GetString());
            Assert.Equal("application/octet-stream", page.Content.Headers.ContentType.MediaType);
            // The same record id under another content type lists nothing, so files are looked up
            // by both values.
            Assert.Empty((await Get(client, $"api/GetList?Id={record}&ContentType=CATSolicitudConvenio")).EnumerateArray());
        }

        [Fact]
        public async Task Agreements_are_registered_with_their_code_and_a_state_from_type_and_discount_and_edited()
        {
            var (admin, edition) = await Edition();
            var (entity, dependency) = Entity();
            var partial = await Agreement(admin, entity, dependency, edition.Id, 1000, 25);
            var full = await Agreement(admin, entity, dependency, edition.Id, 1000, 100, participantes: 5);
            var other = await Agreement(admin, entity, dependency, edition.Id, 1000, 0, tipo: 2, participantes: 6);

            // Expected states: type 1 with a 25% discount gives 2, type 1 with a 100% discount
            // gives 1, and type 2 with no discount gives 0.
            Assert.Equal(new[] { 2, 1, 0 }, new[] { partial, full, other }.Select(x => x.EstadoConvenio));
            // The code joins a fixed prefix, the agreement id padded to at least two digits (7
            // becomes 07), the entity id, the dependency id and the current year.
            Assert.Equal($"CONV-GALRONEX-{partial.Id:00}-{entity}-{dependency}-{DateTime.Now.Year}", partial.CodigoInstitucional);

            // Editing to amount 1500 with a 100% discount must change the state from 2 to 1, the
            // same state a full-discount agreement gets on creation.
            await Json(await PostAgreement(admin, "Edit", entity, dependency, edition.Id, 1500, 100, id: partial.Id));
            var edited = Factory.Db(db => db.CATConvenios.Find(partial.Id));
            Assert.Equal((1500m, 1), (edited.Monto, edited.EstadoConvenio));
            // Id -1 names no agreement, so Edit answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await PostAgreement(admin, "Edit", entity, dependency, edition.Id, 1, 1, id: -1)).StatusCode);
        }

        [Fact]
        public async Task An_agreement_of_type_1_without_discount_is_refused()
        {
            var (admin, edition) = await Edition();
            var (entity, dependency) = Entity();
            var response = await PostAgreement(admin, "Create", entity, dependency, edition.Id, 1000, 0);
            Assert.Equal("El convenio debe tener un descuento mayor a 0", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
            // The entity is new to this test, so any agreement row under it could only come from
            // the refused request.
            Assert.False(Factory.Db(db => db.CATConvenios.Any(x => x.MELRATRAEntidadIdEntidad == entity)));
        }

        [Fact]
        public async Task Agreements_are_browsed_by_entity_and_approval_and_read_with_quotation_and_files()
        {
            var (admin, edition) = await Edition();
            var (entity, dependency) = Entity();
            var first = await Agreement(admin, entity, dependency, edition.Id, 1000, 25);
            var second = await Agreement(admin, entity, dependency, edition.Id, 2000, 10, participantes: 20);
            // Only second is approved, and that decides the financial listing below. The first
            // agreement gets the quotation and the attachment.
            await Post(admin, "api/CAT_Convenios/ChangeStatus", new { statusRequest = new { idConvenio = second.Id } });
            await Post(admin, "api/SaveCoti", Quotation(first.Id, "COT-7"));
            await Json(await admin.PostAsync("api/SaveStorage", new MultipartFormDataContent
            {
                { new StringContent(first.Id.ToString()), "StorageContent.Id" }, { new StringContent("CATConvenios"), "StorageContent.ContentType" },
                { new ByteArrayContent(new byte[] { 1 }), "StorageContent.Files[0].File", "carta.pdf" }, { new StringContent("Carta"), "StorageContent.Files[0].Description" },
            }));

            // Two agreements with page size 1 make two pages. Each record nests its edition and
            // that edition's course, whose id is checked against the edition's course id.
            var byEntity = await Get(admin, $"api/CAT_Convenios/ListByEntity?Id={entity}&Page=1&Size=1");
            Assert.Equal(2, byEntity.GetProperty("totalPages").GetInt32());
            Assert.Equal(edition.CATCursosId, byEntity.GetProperty("records")[0].GetProperty("catEdiciones").GetProperty("catCursos").GetProperty("id").GetInt32());
            var list = (await Get(admin, "api/CAT_Convenios/List?Page=1&Size=2")).GetProperty("records").EnumerateArray().Select(x => x.GetProperty("id").GetInt32());
            // The general list is expected newest first, so its first page of two holds second,
            // then first.
            Assert.Equal(new[] { second.Id, first.Id }, list);
            // A page size of 1000 makes the financial list fit on one page. It must include the
            // approved agreement and leave out the one that is not approved.
            var financial = (await Get(admin, "api/CAT_Convenios/ListFinanciero?Page=1&Size=1000")).GetProperty("records").EnumerateArray().Select(x => x.GetProperty("id").GetInt32()).ToList();
            Assert.Contains(second.Id, financial);
            Assert.DoesNotContain(first.Id, financial);

            // GetConvenio returns the agreement together with a course name, its quotation and its
            // files.
            var agreement = await Get(admin, $"api/CAT_Convenios/GetConvenio?Id={first.Id}");
            Assert.Equal((first.CodigoInstitucional, 1), (agreement.GetProperty("convenio").GetProperty("codigoInstitucional").GetString(), agreement.GetProperty("convenio").GetProperty("tipoConvenio").GetInt32()));
            Assert.False(string.IsNullOrEmpty(agreement.GetProperty("convenio").GetProperty("curso").GetString()));
            Assert.Equal("COT-7", agreement.GetProperty("cotizacion").GetProperty("correlativo").GetString());
            Assert.Equal("Carta", agreement.GetProperty("files").EnumerateArray().Single().GetProperty("descriptionFile").GetString());
            // An agreement whose dependency is unset is still read.
            var orphan = await Agreement(admin, entity, 0, edition.Id, 500, 25);
            // With dependency 0 there is no matching dependency row, yet the agreement's own id
            // must still come back.
            Assert.Equal(orphan.Id, (await Get(admin, $"api/CAT_Convenios/GetConvenio?Id={orphan.Id}")).GetProperty("convenio").GetProperty("id").GetInt32());
        }

        [Fact]
        public async Task Approving_opens_the_institutional_account_with_its_charge_and_credit()
        {
            var (admin, edition) = await Edition();
            var (entity, dependency) = Entity();
            var partial = await Agreement(admin, entity, dependency, edition.Id, 1000, 25);
            var full = await Agreement(admin, entity, dependency, edition.Id, 2000, 100, participantes: 20);

            // Each approval must answer with the same success text, read through the
            // double-encoded message.
            foreach (var agreement in new[] { partial, full })
                Assert.Equal("Se ha realizado el cambio de estado.", Message(await Post(admin, "api/CAT_Convenios/ChangeStatus", new { statusRequest = new { idConvenio = agreement.Id } })));

            // Accounts are opened with the entity as client and named by the agreement's
            // institutional code, so the dictionary is keyed by that code.
            var accounts = Factory.Db(db => db.CCTCuenta.Where(x => x.IdCliente == entity).ToDictionary(x => x.Cuenta));
            // For amount 1000 with a 25% discount, the account opens at 1000 and stands at 750
            // (1000 − 250). Its account type is the first two characters of the edition's account
            // code read as a number, so "12-01" would give 12.
            Assert.Equal((1000m, 750m, int.Parse(edition.CodigoCuenta[..2])), (accounts[partial.CodigoInstitucional].SaldoInicial, accounts[partial.CodigoInstitucional].SaldoActual, accounts[partial.CodigoInstitucional].CodigoTipoCuenta));
            // With a 100% discount the 2000 is fully offset. The account stands at 0, and the
            // agreement is expected in state 5 and marked paid at once.
            Assert.Equal(0m, accounts[full.CodigoInstitucional].SaldoActual);
            Assert.Equal((5, true), Factory.Db(db => (db.CATConvenios.Find(full.Id).EstadoConvenio, db.CATConvenios.Find(full.Id).Pagado)));
            // Ordering by transaction type puts the type 9 charge for the full 1000 first and the
            // type 10 credit for the 250 discount second.
            var movements = Factory.Db(db => db.CCTMovimiento.Where(x => x.Cuenta == partial.CodigoInstitucional).OrderBy(x => x.CodigoTipoTransaccion).Select(x => new { x.CodigoTipoTransaccion, x.Valor }).ToList());
            Assert.Equal(new[] { (9, 1000m), (10, 250m) }, movements.Select(x => (x.CodigoTipoTransaccion, x.Valor)));
            // An approved agreement that still owes money is expected in state 4.
            Assert.Equal(4, Factory.Db(db => db.CATConvenios.Find(partial.Id).EstadoConvenio));

            // Approving the same agreement a second time is refused with 400.
            var again = await admin.PostAsJsonAsync("api/CAT_Convenios/ChangeStatus", new { statusRequest = new { idConvenio = partial.Id } });
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        }

        [Fact]
        public async Task Payments_lower_the_balance_until_the_agreement_is_paid()
        {
            var (admin, edition) = await Edition();
            var (entity, dependency) = Entity();
            var agreement = await Agreement(admin, entity, dependency, edition.Id, 1000, 25);
            await Post(admin, "api/CAT_Convenios/ChangeStatus", new { statusRequest = new { idConvenio = agreement.Id } });

            // Paying 500 on a 750 balance leaves 250, and the agreement stays in state 4.
            await Json(await Pay(admin, agreement.Id, 500, 101));
            Assert.Equal((4, 250m), Factory.Db(db => (db.CATConvenios.Find(agreement.Id).EstadoConvenio, db.CCTCuenta.Single(x => x.Cuenta == agreement.CodigoInstitucional).SaldoActual)));
            // The remaining 250 brings the balance to 0, which must set state 5 and the paid flag.
            await Json(await Pay(admin, agreement.Id, 250, 102));

            var paid = Factory.Db(db => db.CATConvenios.Find(agreement.Id));
            Assert.Equal((5, true), (paid.EstadoConvenio, paid.Pagado));
            // Each payment leaves one CUR row tied to the agreement, in the order the payments
            // were made.
            Assert.Equal(new[] { "CUR-101", "CUR-102" }, Factory.Db(db => db.CCTCURS.Where(x => x.CATConveniosId == agreement.Id).OrderBy(x => x.Id).Select(x => x.NumberCUR).ToList()));
            // Payment movements are those with TipoPago 1 on the agreement's account. Each one
            // carries its n63a value as the document number.
            Assert.Equal(new[] { 101, 102 }, Factory.Db(db => db.CCTMovimiento.Where(x => x.Cuenta == agreement.CodigoInstitucional && x.TipoPago == 1).OrderBy(x => x.Id).Select(x => x.NumeroDeDocumentoContable).ToList()));
            // Once the balance is 0, even a payment of 1 is refused with a message saying so.
            Assert.Equal("El convenio tiene saldo 0", Message(await (await Pay(admin, agreement.Id, 1, 103)).Content.ReadFromJsonAsync<JsonElement>()));
        }

        [Fact]
        public async Task A_payment_above_the_balance_is_refused()
        {
            var (admin, edition) = await Edition();
            var (entity, dependency) = Entity();
            var agreement = await Agreement(admin, entity, dependency, edition.Id, 1000, 25);
            await Post(admin, "api/CAT_Convenios/ChangeStatus", new { statusRequest = new { idConvenio = agreement.Id } });

            // 751 is one more than the 750 owed, so the payment is refused with 400.
            var response = await Pay(admin, agreement.Id, 751, 201);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("El monto ingresado es menor o mayor a la cantidad que se adeuda.", Message(await response.Content.ReadFromJsonAsync<JsonElement>()));
            // The refused payment must leave the balance at 750.
            Assert.Equal(750m, Factory.Db(db => db.CCTCuenta.Single(x => x.Cuenta == agreement.CodigoInstitucional).SaldoActual));
        }

        /// <summary>
        /// The 26 column names in the order the import expects. Participant returns its 26 values
        /// in the same order, so each row lines up with this header.
        /// </summary>
        private static readonly string[] Header = { "USERNAME", "DPI", "NOMBRES", "APELLIDOS", "FECHANACIMIENTO", "GENERO", "IDENTIDADCULTURAL", "COMUNIDADLINGUISTICA", "NIT", "NACIONALIDAD", "REDEPARTAMENTO",
            "REMUNICIPIO", "CELULAR", "PROGRADOACADEMICO", "PROPROFESIONUOFICIO", "LABACTIVIDADECONOMICA", "LABENTIDAD", "LABDEPENDENCIA", "LABPUESTOFUNCIONAL", "LABRENGLON", "LABEMPRESA",
            "LOGFECHAREGISTRO", "EMAIL", "CODIGOCUENTAEDICION", "CODIGOINSTITUCIONAL", "DELEGACION" };

        /// <summary>A valid DPI: 8 digits, their check digit, department 01 and municipality 01.</summary>
        private static string Dpi()
        {
            // Weights 2 to 9 apply to the eight digits from left to right, and the sum is taken
            // mod 11. For example, 12345678 gives 2+6+12+20+30+42+56+72 = 240, and 240 mod 11 = 9,
            // so the DPI is 123456789 followed by 0101. A remainder of 10 cannot be one digit, so
            // that number is dropped and another is drawn.
            while (true)
            {
                var number = Rng.Next(10_000_000, 100_000_000).ToString();
                var check = number.Select((d, i) => (d - '0') * (i + 2)).Sum() % 11;
                if (check < 10) return number + check + "0101";
            }
        }

        /// <summary>A valid NIT: 7 digits and their check digit.</summary>
        private static string Nit()
        {
            // Weights 8 down to 2 apply to the seven digits. For example, 1234567 gives 112, 112
            // mod 11 = 2, and (11 − 2) mod 11 = 9, so the NIT is 12345679. A remainder of 0 gives
            // check 0 through the outer mod, and a remainder of 1 gives 10, written as K.
            var number = Rng.Next(1_000_000, 10_000_000).ToString();
            var check = (11 - number.Select((d, i) => (d - '0') * (8 - i)).Sum() % 11) % 11;
            return number + (check == 10 ? "K" : check.ToString());
        }

        /// <summary>
        /// Builds one row for the given user name, DPI, edition account code and agreement code.
        /// The NIT is new on every call, and the e-mail comes from the user name.
        /// </summary>
        private static object[] Participant(string user, string dpi, string cuenta, string codigo)
            => new object[] { user, dpi, "Juan", "Pérez " + user, "1990-05-14", "M", "Ladino", "Español", Nit(), "Guatemalteca", "Guatemala", "Guatemala", "55551234", "Licenciatura", "Administrador",
                "PUB", "MINFIN", "DTI", "Analista", "011", "-", "2024-01-10", user + "@example.org", cuenta, codigo, "1" };

        /// <summary>
        /// Uploads the rows as an xlsx file in the File part. The first row passed is the header.
        /// </summary>
        private static Task<HttpResponseMessage> Import(HttpClient client, params object[][] rows)
            => client.PostAsync("api/CAT_Convenios/ImportData", new MultipartFormDataContent { { new ByteArrayContent(Spreadsheet.Xlsx(rows)), "File", "participantes.xlsx" } });

        [Fact]
        public async Task Participants_are_imported_as_users_enrolled_with_accounts_and_in_moodle()
        {
            var (admin, edition) = await Edition();
            var (entity, dependency) = Entity();
            // The agreement allows 4 participants, matching the 4 data rows sent below.
            var agreement = await Agreement(admin, entity, dependency, edition.Id, 600, 10, participantes: 4);
            // This user exists, and the test expects its row to fail because no person is found
            // for it.
            var noPerson = (await SignUp()).user.GetProperty("userName").GetString();
            Factory.Db(db => { db.CCTPlanCuotas.Add(new CCTPlanCuotas { CATEdicionesId = edition.Id, Monto = 300, CodigoTipoTransaccion = 1 }); return db.SaveChanges(); });
            // Eight hex characters added to the new user names, so the imported users can be found
            // with EndsWith(tag).
            var tag = Guid.NewGuid().ToString("N")[..8];
            var (dpi1, dpi2) = (Dpi(), Dpi());

            // Rows count from 1 at the header. The a and b rows are 2 and 3, the row with DPI 123
            // is 4 and the noPerson row is 5, as the error messages below expect.
            var result = await Json(await Import(admin, Header, Participant("a" + tag, dpi1, edition.CodigoCuenta, agreement.CodigoInstitucional), Participant("b" + tag, dpi2, edition.CodigoCuenta, agreement.CodigoInstitucional),
                Participant("c" + tag, "123", edition.CodigoCuenta, agreement.CodigoInstitucional), Participant(noPerson, Dpi(), edition.CodigoCuenta, agreement.CodigoInstitucional)));
            var information = result.EnumerateArray().Select(x => x.GetProperty("information").GetString()).ToList();
            Assert.Contains("Error: Usuario no encontrado en la fila 4", information);
            Assert.Contains("Error: Persona no encontrada en la fila 5", information);
            // The summary comes last and counts only the two rows that were saved.
            Assert.Equal("Se guardaron 2 inscripciones", information.Last());

            // Only the a and b users are expected to exist. The row with DPI 123 creates none.
            var users = Factory.Db(db => db.Users.Where(x => x.UserName.EndsWith(tag)).Select(x => x.Id).ToList());
            Assert.Equal(2, users.Count);
            Assert.Equal(new[] { dpi1, dpi2 }.OrderBy(x => x), Factory.Db(db => db.SGPersona.Where(x => users.Contains(x.AppUserId)).Select(x => x.DPI).ToList()).OrderBy(x => x));
            var inscriptions = Factory.Db(db => db.CATInscripciones.Where(x => users.Contains(x.AppUserId)).ToList());
            Assert.All(inscriptions, x => Assert.Equal((edition.Id, agreement.CodigoInstitucional, 1), (x.CATEdicionesId, x.CodigoInstitucional, x.Estado)));
            Assert.Equal(2, inscriptions.Count);
            Assert.Equal(2, Factory.Db(db => db.CCTCuenta.Count(x => users.Contains(x.IdCliente) && x.Cuenta == edition.CodigoCuenta)));
            // The two imported users have four movements between them, with the 300 installment
            // plan of type 1 in place for the edition.
            Assert.Equal(4, Factory.Db(db => db.CCTMovimiento.Count(x => users.Contains(x.IdCliente))));
            // Each enrolment takes one place, so CupoActual grows by 2 from the value read when
            // the edition was built.
            Assert.Equal(edition.CupoActual + 2, Factory.Db(db => db.CATEdiciones.Find(edition.Id).CupoActual));

            // Each imported person must appear in the Moodle state with their DPI as username and
            // be enrolled in the course whose id equals edition.Id.
            var state = await MoodleState(Factory);
            foreach (var dpi in new[] { dpi1, dpi2 })
            {
                var moodleId = state.GetProperty("users").EnumerateArray().Single(x => x.GetProperty("username").GetString() == dpi).GetProperty("id").GetInt32();
                Assert.Contains(state.GetProperty("enrolments").EnumerateArray(), x => x.GetProperty("userid").GetInt32() == moodleId && x.GetProperty("courseid").GetInt32() == edition.Id);
            }
        }

        [Fact]
        public async Task A_spreadsheet_with_a_wrong_header_is_refused()
        {
            var client = await SignedIn();
            // ToArray copies Header, so renaming the first column does not change the shared array
            // used by other tests.
            var header = Header.ToArray();
            header[0] = "USUARIO";
            var response = await Import(client, header, Participant("x", Dpi(), "12-01", "CONV"));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            // This refusal body is plain text rather than JSON, so it is read as a string.
            Assert.Equal("Estructura del archivo incorrecta", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task The_people_enrolled_through_an_entitys_agreements_are_listed()
        {
            var (admin, edition) = await Edition();
            var (entity, dependency) = Entity();
            var (otherEntity, otherDependency) = Entity();
            var first = await Agreement(admin, entity, dependency, edition.Id, 1000, 25);
            var second = await Agreement(admin, entity, dependency, edition.Id, 1000, 50, participantes: 20);
            var other = await Agreement(admin, otherEntity, otherDependency, edition.Id, 1000, 25);
            // Each person is inserted directly with an inscription that carries one agreement's
            // code: two under entity and one under otherEntity. Select is lazy, so the inserts run
            // during ToList.
            var people = new[] { ("Zapata", first), ("Álvarez", second), ("Bonilla", other) }.Select(p => Factory.Db(db =>
            {
                var id = Guid.NewGuid().ToString();
                db.Users.Add(new AppUser { Id = id, UserName = id, Email = id + "@example.org", DisplayName = p.Item1 });
                db.SGPersona.Add(new SGPersona { AppUserId = id, DPI = Dpi(), Nombres = "Ana", Apellidos = p.Item1 });
                db.CATInscripciones.Add(new CATInscripciones { AppUserId = id, CATEdicionesId = edition.Id, CodigoInstitucional = p.Item2.CodigoInstitucional, Estado = 1, FechaCreacion = DateTime.Now });
                db.SaveChanges();
                return id;
            })).ToList();

            // Two matching people with page size 1 make two pages.
            var page = await Get(admin, $"api/CAT_Convenios/ListEnrollByEntity?Id={entity}&Page=1&Size=1");
            Assert.Equal(2, page.GetProperty("totalPages").GetInt32());
            // Without Page and Size the whole list comes back. It is compared after sorting, since
            // its order is not checked.
            var all = (await Get(admin, $"api/CAT_Convenios/ListEnrollByEntity?Id={entity}")).GetProperty("records").EnumerateArray().ToList();
            // Bonilla's inscription uses the other entity's agreement, so it must not appear here.
            Assert.Equal(new[] { "Zapata", "Álvarez" }.OrderBy(x => x), all.Select(x => x.GetProperty("apellidos").GetString()).OrderBy(x => x));
            Assert.Equal(new[] { people[0], people[1] }.OrderBy(x => x), all.Select(x => x.GetProperty("appUserId").GetString()).OrderBy(x => x));
            Assert.All(all, x => Assert.Equal(edition.Id, x.GetProperty("edicionId").GetInt32()));
        }
    }
}
