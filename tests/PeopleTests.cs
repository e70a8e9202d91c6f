/*
 * Tests person records, delegations, password recovery and user migration against the API.
 * Requests go through clients signed in as different users, or through anonymous ones. Helpers
 * seed delegations straight into the database, sign in again to get a client with a fresh bearer
 * token, and create a user together with a person record. Mails sent by the API are read back
 * through Factory.Mails to pull out tokens and check their content. The migration test builds a
 * spreadsheet in memory and checks both the per-row messages and that a migrated user can sign in.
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
using Microsoft.Extensions.DependencyInjection;

namespace Tests
{
    /// <summary>Person records, delegations, password recovery and the migration of users.</summary>
    public class PeopleTests : ApiTest
    {
        public PeopleTests(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// Takes 13 bytes of a new Guid and turns each into a digit modulo 10, then writes them as
        /// groups of 4, 5 and 4 joined by dashes; for example, digits 1234567890123 become
        /// "1234-56789-0123". No check digit is computed.
        /// </summary>
        private static string NewDpi()
        {
            var digits = string.Concat(Guid.NewGuid().ToByteArray().Take(13).Select(b => (char)('0' + b % 10)));
            return $"{digits[..4]}-{digits[4..9]}-{digits[9..]}";
        }

        /// <summary>
        /// Inserts the delegation directly and returns the id the database assigned on SaveChanges.
        /// </summary>
        private int Delegacion(string name) => Factory.Db(db =>
        {
            var delegacion = new CATDelegacion { Delegacion = name, CreatedAt = DateTime.Now, UpdatedAt = DateTime.Now };
            db.Delegaciones.Add(delegacion);
            db.SaveChanges();
            return delegacion.Id;
        });

        /// <summary>
        /// Builds a new client on each call and sets its bearer header from the token in the login
        /// answer, so a token can be taken again after a change to the user.
        /// </summary>
        private async Task<HttpClient> Login(string email, string password)
        {
            var client = Factory.CreateClient();
            var user = await Post(client, "api/account/login", new { email, password });
            client.DefaultRequestHeaders.Authorization = new("Bearer", user.GetProperty("token").GetString());
            return client;
        }

        /// <summary>
        /// A random email keeps each signed-up user distinct. Names are sent in lower case, and a
        /// new Central delegation is created on each call.
        /// </summary>
        private async Task<(HttpClient client, string id, string email)> WithPerson(string dpi, string celular = null)
        {
            var email = Guid.NewGuid().ToString("N") + "@example.org";
            var (client, user) = await SignUp(email);
            await Post(client, "api/SGPersonas/Create", new { sgPersona = new { dpi, nombres = "ana maría", apellidos = "lópez", catDelegacionId = Delegacion("Central"), celular } });
            return (client, user.GetProperty("id").GetString(), email);
        }

        [Fact]
        public async Task Delegations_are_listed()
        {
            var client = await SignedIn();
            Delegacion("Quetzaltenango");
            Delegacion("Petén");
            var names = (await Get(client, "api/CATDelegaciones/List")).EnumerateArray().Select(x => x.GetProperty("delegacion").GetString()).ToList();
            Assert.Contains("Quetzaltenango", names);
            Assert.Contains("Petén", names);
        }

        [Fact]
        public async Task A_person_record_is_created_renaming_the_user_then_edited_and_deleted()
        {
            var dpi = NewDpi();
            var (client, id, email) = await WithPerson(dpi);
            // Both the stored DPI and the new user name are expected without dashes.
            var plain = dpi.Replace("-", "");

            var person = await Get(client, "api/SGPersonas/Details?UserID=" + id);
            Assert.Equal(plain, person.GetProperty("dpi").GetString());
            // Names are stored in upper case: "ana maría" becomes "ANA MARÍA".
            Assert.Equal("ANA MARÍA", person.GetProperty("nombres").GetString());
            // Signing in again shows that the user name has been replaced by the plain DPI.
            var me = await Login(email, "Pa$$w0rd1");
            Assert.Equal(plain, (await Get(me, "api/account")).GetProperty("userName").GetString());

            var other = NewDpi();
            // Editing to a new DPI renames the user again, as the later login confirms.
            await Post(me, "api/SGPersonas/Edit", new { sgPersona = new { dpi = other, nombres = "ana lucía", apellidos = "lópez garcía", catDelegacionId = 1, nit = "1234567" } });
            person = await Get(me, "api/SGPersonas/Details?UserID=" + id);
            Assert.Equal(other.Replace("-", ""), person.GetProperty("dpi").GetString());
            Assert.Equal("LÓPEZ GARCÍA", person.GetProperty("apellidos").GetString());
            Assert.Equal("1234567", person.GetProperty("nit").GetString());
            Assert.Equal(other.Replace("-", ""), (await Get(await Login(email, "Pa$$w0rd1"), "api/account")).GetProperty("userName").GetString());

            await Post(me, "api/SGPersonas/Delete", new { userID = id });
            // After the delete, Details still answers with an object, but its dpi is null.
            Assert.Equal(JsonValueKind.Null, (await Get(me, "api/SGPersonas/Details?UserID=" + id)).GetProperty("dpi").ValueKind);
        }

        [Fact]
        public async Task A_DPI_already_stored_is_refused_with_or_without_dashes()
        {
            var dpi = NewDpi();
            // The first record is stored without dashes and the second request sends the same
            // digits with dashes, so the refusal shows that the comparison ignores dashes.
            await WithPerson(dpi.Replace("-", ""));
            var client = await SignedIn();
            var response = await client.PostAsJsonAsync("api/SGPersonas/Create", new { sgPersona = new { dpi, nombres = "eva", apellidos = "ruiz", catDelegacionId = Delegacion("Central") } });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("Ya existe un registro para el numero de DPI que esta guardando", await response.Content.ReadAsStringAsync());

            var (_, _, email) = await WithPerson(NewDpi());
            // Editing another user's record to the same DPI gets the same refusal.
            var edit = await (await Login(email, "Pa$$w0rd1")).PostAsJsonAsync("api/SGPersonas/Edit", new { sgPersona = new { dpi, nombres = "eva", apellidos = "ruiz", catDelegacionId = 1 } });
            Assert.Equal("Ya existe un registro para el numero de DPI que esta guardando", await edit.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task A_forgotten_user_is_mailed_to_the_user_by_CUI_without_signing_in()
        {
            var dpi = NewDpi();
            var (_, id, email) = await WithPerson(dpi, "55551234");
            var anonymous = Factory.CreateClient();
            var found = await Post(anonymous, "api/ForgotUser", new { cui = dpi.Replace("-", "") });
            // The answer to the anonymous caller contains neither the email, the user id nor the
            // phone number.
            Assert.DoesNotContain(email, found.GetRawText());
            Assert.DoesNotContain(id, found.GetRawText());
            Assert.DoesNotContain("55551234", found.GetRawText());

            var html = (await Factory.Mails()).Single(m => m.GetProperty("to")[0].GetString() == email).GetProperty("html").GetString();
            Assert.Contains(dpi.Replace("-", ""), html);
            // The reset token is read from the mail text between "código: " and the next "<".
            var token = System.Text.RegularExpressions.Regex.Match(html, "código: ([^<]+)<").Groups[1].Value;
            await Post(anonymous, "api/AccountsManager/ResetPassword", new { email, token, password = "Nueva#2024" });
            // Signing in with the new password proves that the mailed token worked.
            await Login(email, "Nueva#2024");
        }

        [Fact]
        public async Task An_unknown_CUI_is_refused()
        {
            var response = await Factory.CreateClient().PostAsJsonAsync("api/ForgotUser", new { cui = "0000000000000" });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("El usuario no existe o no ha creado su perfil.", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
        }

        [Fact]
        public async Task A_password_or_the_email_and_password_are_changed_by_user_id_and_the_change_is_mailed()
        {
            var admin = await SignedIn();
            var (_, user) = await SignUp();
            var id = user.GetProperty("id").GetString();
            // The field named token carries the user id, not a reset token, so the admin needs
            // nothing from the user.
            await Post(admin, "api/Accounts/ChangePassword", new { userData = new { token = id, password = "Nueva#2024" } });
            await Login(user.GetProperty("email").GetString(), "Nueva#2024");

            var email = Guid.NewGuid().ToString("N") + "@example.org";
            // ChangeUser sets a new email and password together, and the mail goes to the new
            // address.
            await Post(admin, "api/Accounts/ChangeUser", new { userData = new { token = id, email, password = "Otra#2025x" } });
            await Login(email, "Otra#2025x");
            var mail = (await Factory.Mails()).Single(m => m.GetProperty("to")[0].GetString() == email);
            Assert.Equal("Reinicio de password", mail.GetProperty("subject").GetString());
            Assert.Contains("Test", mail.GetProperty("html").GetString());
            // The name marker in the mail template is expected to be filled in.
            Assert.DoesNotContain("[NAME]", mail.GetProperty("html").GetString());

            var response = await admin.PostAsJsonAsync("api/Accounts/ChangePassword", new { userData = new { token = "nadie", password = "Nueva#2024" } });
            // An id that matches no user is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task A_password_is_reset_with_an_Identity_token_and_the_reset_is_mailed()
        {
            var (_, user) = await SignUp();
            var email = user.GetProperty("email").GetString();
            string token;
            // The token comes from Identity's UserManager in its own service scope, outside any
            // request.
            using (var scope = Factory.Services.CreateScope())
            {
                var users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
                token = await users.GeneratePasswordResetTokenAsync(await users.FindByEmailAsync(email));
            }
            var anonymous = Factory.CreateClient();
            await Post(anonymous, "api/AccountsManager/ResetPassword", new { email, token, password = "Nueva#2024" });
            await Login(email, "Nueva#2024");
            Assert.Contains(await Factory.Mails(), m => m.GetProperty("to")[0].GetString() == email);

            var again = await anonymous.PostAsJsonAsync("api/AccountsManager/ResetPassword", new { email, token, password = "Otra#2025x" });
            // Resetting the password changes the user's security stamp, so Identity rejects the
            // same token the second time.
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        }

        [Fact]
        public async Task A_reset_for_an_unknown_email_is_refused()
        {
            var response = await Factory.CreateClient().PostAsJsonAsync("api/AccountsManager/ResetPassword", new { email = "nadie@example.org", token = "x", password = "Nueva#2024" });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            // The error comes back as JSON with a message field.
            Assert.Equal("Ocurrio un error al reiniciar la contraseña", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
        }

        [Fact]
        public async Task The_entity_of_an_institutional_user_is_found()
        {
            var client = await SignedIn();
            Factory.Db(db => { db.MELRATRAEntidad.Add(new MELRATRAEntidad { IdEntidad = "E7", Entidad = "Municipalidad de Mixco" }); return db.SaveChanges(); });
            // The role is created without checking the answer, and its id is then read from the
            // role list by name.
            await client.PostAsJsonAsync("api/Roles/Create", new { rolName = "pinstitucional" });
            var role = (await Get(client, "api/Roles/List")).EnumerateArray().Single(x => x.GetProperty("name").GetString() == "pinstitucional").GetProperty("id").GetString();
            var userId = (await SignUp()).user.GetProperty("id").GetString();
            // Assigning the role with entidad E7 ties the user to that entity, which GetEntity
            // then reports.
            await Post(client, "api/Roles/ToAssing", new { roleId = role, userId, entidad = "E7" });

            Assert.Equal("Municipalidad de Mixco", (await Get(client, "api/GetEntity?Usuario=" + userId)).GetProperty("entidad").GetString());
            // An unknown user is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/GetEntity?Usuario=nadie")).StatusCode);
        }

        [Fact]
        public async Task Users_and_their_person_records_are_migrated_from_a_spreadsheet()
        {
            // The header lists 42 columns. Row fills every cell with the text NULL and then sets
            // user name, DPI, names, surnames, birth date, NIT, home phone, mobile, status and
            // email, at indexes 0–4, 9, 22, 24, 37 and 41.
            var header = new object[] { "USERNAME", "DPI", "NOMBRES", "APELLIDOS", "FECHANACIMIENTO", "ESTADOCIVIL", "GENERO", "IDENTIDADCULTURAL", "COMUNIDADLINGUISTICA",
                "NIT", "NACIONALIDAD", "NUMEROPASAPORTE", "FECHAEMISIONPASAPORTE", "PAISPASAPORTE", "RECALLEAVENIDA", "REAPTOSIMILAR", "RENUMEROCASA", "REZONA", "RECOLONIABARRIOALDEA",
                "REDEPARTAMENTO", "REMUNICIPIO", "REAPARTADOPOSTAL", "TELEFONOCASA", "COMPANIACELULAR", "CELULAR", "PROGRADOACADEMICO", "PROPROFESIONUOFICIO", "PROCOLEGIOPROFESIONAL",
                "PRONUMEROCOLEGIADO", "LABACTIVIDADECONOMICA", "LABENTIDAD", "LABDEPENDENCIA", "LABPUESTONOMINAL", "LABPUESTOFUNCIONAL", "LABRENGLON", "LABEMPRESA", "LABFECHAINGRESO",
                "LOGESTATUSREGISTRO", "LOGFECHAREGISTRO", "LOGFECHAACTUALIZACION", "LOGFECHAELIMINACION", "EMAIL" };
            object[] Row(string user, string dpi, string nit)
            {
                var row = Enumerable.Repeat<object>("NULL", 42).ToArray();
                (row[0], row[1], row[2], row[3], row[4], row[9], row[22], row[24], row[37], row[41]) = (user, dpi, "María", "López", "1990-05-04", nit, "22334455", "55550000", "A", user + "@example.org");
                return row;
            }
            // The tag keeps user names and emails unique between runs.
            var tag = Guid.NewGuid().ToString("N")[..8];
            // Valid CUIs (check digit, department 01, municipality 01) and NITs (check digit).
            var taken = Row("dup" + tag, "1234567890101", "12345679");
            // This row reuses the DPI of the first data row and takes over its email, so creating
            // its user fails.
            taken[41] = "ml" + tag + "@example.org";
            // Rows are counted with the header as row 1: ml is row 2, jp row 3, the DPI 123 row 4
            // and the reused email row 5. Only the first two data rows are saved.
            var file = Spreadsheet.Xlsx(header, Row("ml" + tag, "1234567890101", "12345679"), Row("jp" + tag, "2345678990101", "76543218"), Row("xx" + tag, "123", "12345679"), taken);

            var client = await SignedIn();
            var form = new MultipartFormDataContent { { new ByteArrayContent(file), "File", "usuarios.xlsx" } };
            var answer = await Json(await client.PostAsync("api/ImportData/CreateUser", form));
            Assert.Contains("Ocurrio un error con el numero de 123 en la fila 4 fila ignorada", answer.GetProperty("message").GetString());
            Assert.Contains($"Ocurrio un error al crear el usuario dup{tag} en la fila 5 fila ignorada", answer.GetProperty("message").GetString());
            Assert.EndsWith("registros guardados 2", answer.GetProperty("message").GetString());

            // Migrated users sign in with the password that the import assigns to them.
            var migrated = await Login("jp" + tag + "@example.org", "PLACEHOLDER-Password-1$");
            var id = (await Get(migrated, "api/account")).GetProperty("id").GetString();
            var person = await Get(migrated, "api/SGPersonas/Details?UserID=" + id);
            Assert.Equal("2345678990101", person.GetProperty("dpi").GetString());
            Assert.True(person.GetProperty("isMigratedUser").GetBoolean());
            // The TELEFONOCASA value comes back as labTelefono.
            Assert.Equal("22334455", person.GetProperty("labTelefono").GetString());
        }
    }
}
