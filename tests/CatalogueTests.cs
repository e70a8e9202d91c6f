/*
 * Runs create, edit, list, details and delete round trips through the catalogue controllers. These
 * cover account, document and transaction types, the pairing of transaction types with account
 * types, automatic operations, and the MELRATRA degree, community and budget-line tables. Every
 * test signs up its own user, but all tests in the api collection share one database. Some
 * assertions therefore look only for codes the test created or accept extra rows, while others
 * count whole tables and rely on no other test writing to them. A deletion is confirmed by a 404
 * from the matching Details endpoint or by reading the table with Factory.Db.
 */
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>Account, document and transaction types, their pairings, automatic operations and the MELRATRA catalogues.</summary>
    public class CatalogueTests : ApiTest
    {
        public CatalogueTests(ApiFactory factory) : base(factory) { }

        [Fact]
        public async Task AccountTypes_are_created_listed_edited_and_deleted()
        {
            var client = await SignedIn();
            // Create and Edit payloads wrap the entity in a property named after it. Edit finds
            // the row by codigoTipoCuenta and replaces its other fields.
            await Post(client, "api/CCTTiposDeCuentas/Create", new { cctTiposDeCuenta = new { codigoTipoCuenta = 21, descripcion = "Diplomados", creditoDebito = "D" } });
            await Post(client, "api/CCTTiposDeCuentas/Create", new { cctTiposDeCuenta = new { codigoTipoCuenta = 22, descripcion = "Convenios", creditoDebito = "C" } });
            await Post(client, "api/CCTTiposDeCuentas/Edit", new { cctTiposDeCuenta = new { codigoTipoCuenta = 22, descripcion = "Convenios institucionales", creditoDebito = "C" } });

            var list = await Get(client, "api/CCTTiposDeCuentas/List");
            // Uses Contains rather than a count, because other tests may add account types to the
            // same table.
            Assert.Contains(list.EnumerateArray(), x => x.GetProperty("codigoTipoCuenta").GetInt32() == 21);
            var details = await Get(client, "api/CCTTiposDeCuentas/Details?CodigoTipoCuenta=22");
            Assert.Equal("Convenios institucionales", details.GetProperty("descripcion").GetString());

            // Delete takes only the key, not the wrapped entity.
            await Post(client, "api/CCTTiposDeCuentas/Delete", new { codigoTipoCuenta = 22 });
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/CCTTiposDeCuentas/Details?CodigoTipoCuenta=22")).StatusCode);
        }

        [Fact]
        public async Task An_empty_required_field_answers_400_with_the_validators_message()
        {
            var client = await SignedIn();
            // An empty nombre fails validation, and the validator's message comes back in the 400
            // body.
            var response = await client.PostAsJsonAsync("api/CCTTiposDeDocumentos/Create", new { cctTiposDeDocumento = new { codigoTipoDocumento = 5, nombre = "" } });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("'Nombre' must not be empty.", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DocumentTypes_are_created_listed_edited_and_deleted()
        {
            var client = await SignedIn();
            await Post(client, "api/CCTTiposDeDocumentos/Create", new { cctTiposDeDocumento = new { codigoTipoDocumento = 1, nombre = "Recibo" } });
            await Post(client, "api/CCTTiposDeDocumentos/Create", new { cctTiposDeDocumento = new { codigoTipoDocumento = 2, nombre = "Factura" } });
            await Post(client, "api/CCTTiposDeDocumentos/Edit", new { cctTiposDeDocumento = new { codigoTipoDocumento = 2, nombre = "Factura electrónica" } });

            Assert.True((await Get(client, "api/CCTTiposDeDocumentos/List")).GetArrayLength() >= 2);
            Assert.Equal("Factura electrónica", (await Get(client, "api/CCTTiposDeDocumentos/Details?CodigoTipoDocumento=2")).GetProperty("nombre").GetString());
            await Post(client, "api/CCTTiposDeDocumentos/Delete", new { codigoTipoDocumento = 1 });
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/CCTTiposDeDocumentos/Details?CodigoTipoDocumento=1")).StatusCode);
        }

        /// <summary>
        /// Builds a transaction-type payload. The value goes into both porcentaje and valorFijo,
        /// and operacion decides whether the type adds to or takes from a balance.
        /// </summary>
        private static object Transaction(int code, string description, string operacion, decimal valor = 1) => new
        {
            codigoTipoTransaccion = code, descripcion = description, operacion, automatica = "N", documentoAmpara = "R",
            generaComision = "N", porcentaje = valor, valorFijo = valor, operador = "+", tipoDoc = "1", imprimeRecibo = "S"
        };

        [Fact]
        public async Task TransactionTypes_are_managed_and_those_that_increase_a_balance_are_listed()
        {
            var client = await SignedIn();
            await Post(client, "api/CCTTiposDeTransacciones/Create", new { cctTiposDeTransaccion = Transaction(301, "Cargo inscripción", "1") });
            // Created with value 0 and then edited to 1. Its operacion of "-1" keeps it out of
            // IncrementOperations, which lists code 301 with "1".
            await Post(client, "api/CCTTiposDeTransacciones/Create", new { cctTiposDeTransaccion = Transaction(302, "Pago tarjeta", "-1", 0) });
            await Post(client, "api/CCTTiposDeTransacciones/Edit", new { cctTiposDeTransaccion = Transaction(302, "Pago con tarjeta", "-1") });

            var increments = await Get(client, "api/CCTTiposDeTransacciones/IncrementOperations");
            var codes = increments.EnumerateArray().Select(x => x.GetProperty("codigoTipoTransaccion").GetInt32()).ToList();
            Assert.Contains(301, codes);
            Assert.DoesNotContain(302, codes);
            Assert.Equal("Pago con tarjeta", (await Get(client, "api/CCTTiposDeTransacciones/Details?CodigoTipoTransaccion=302")).GetProperty("descripcion").GetString());
            Assert.True((await Get(client, "api/CCTTiposDeTransacciones/List")).GetArrayLength() >= 2);

            await Post(client, "api/CCTTiposDeTransacciones/Delete", new { codigoTipoTransaccion = 302 });
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/CCTTiposDeTransacciones/Details?CodigoTipoTransaccion=302")).StatusCode);
        }

        [Fact]
        public async Task TransactionTypes_allowed_per_account_type_are_managed()
        {
            var client = await SignedIn();
            // A pairing is keyed by both codes, so Details and Delete take the account type and
            // the transaction type together.
            await Post(client, "api/CCTTiposTransXTipoCtas/Create", new { cctTiposTransXTipoCta = new { codigoTipoCuenta = 31, codigoTipoTransaccion = 1 } });
            await Post(client, "api/CCTTiposTransXTipoCtas/Create", new { cctTiposTransXTipoCta = new { codigoTipoCuenta = 31, codigoTipoTransaccion = 2 } });

            var list = await Get(client, "api/CCTTiposTransXTipoCtas/List");
            Assert.Equal(2, list.EnumerateArray().Count(x => x.GetProperty("codigoTipoCuenta").GetInt32() == 31));
            // Get fails the test on a non-success status, so this line alone shows the pair
            // exists.
            await Get(client, "api/CCTTiposTransXTipoCtas/Details?CodigoTipoCuenta=31&CodigoTipoTransaccion=2");
            await Post(client, "api/CCTTiposTransXTipoCtas/Delete", new { codigoTipoCuenta = 31, codigoTipoTransaccion = 2 });
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/CCTTiposTransXTipoCtas/Details?CodigoTipoCuenta=31&CodigoTipoTransaccion=2")).StatusCode);
        }

        [Fact]
        public async Task AutomaticOperations_are_managed()
        {
            var (client, user) = await SignUp();
            var idCliente = "C-" + user.GetProperty("id").GetString();
            // An operation is keyed by client, account, transaction type and starting period. The
            // two creates differ only in periodoInicial, so both are kept, and the Edit with start
            // 2 changes the second one's value to 175.
            object Operation(int start, decimal value) => new { idCliente, cuenta = "12-01", codigoTipoTransaccion = 5, periodoInicial = start, periodoFinal = 12, fraccion = 1, valor = value };
            await Post(client, "api/CCTOperacionAutomaticas/Create", new { cctOperacionAutomatica = Operation(1, 100) });
            await Post(client, "api/CCTOperacionAutomaticas/Create", new { cctOperacionAutomatica = Operation(2, 150) });
            await Post(client, "api/CCTOperacionAutomaticas/Edit", new { cctOperacionAutomatica = Operation(2, 175) });

            // Counts the whole table, so it holds only while no other test creates automatic
            // operations.
            Assert.Equal(2, (await Get(client, "api/CCTOperacionAutomaticas/List")).GetArrayLength());
            var details = await Get(client, $"api/CCTOperacionAutomaticas/Details?IdCliente={idCliente}&Cuenta=12-01&CodigoTipoTransaccion=5&PeriodoInicial=2");
            Assert.Equal(175, details.GetProperty("valor").GetDecimal());
            // UsuarioRegistro is not in the payload; the server fills it with the signed-in user's
            // id.
            Assert.Equal(user.GetProperty("id").GetString(), Factory.Db(db => db.CCTOperacionAutomatica.First(x => x.IdCliente == idCliente).UsuarioRegistro));
            await Post(client, "api/CCTOperacionAutomaticas/Delete", new { idCliente, cuenta = "12-01", codigoTipoTransaccion = 5, periodoInicial = 1 });
            // Deleting the period-1 operation leaves just the period-2 one.
            Assert.Single((await Get(client, "api/CCTOperacionAutomaticas/List")).EnumerateArray());
        }

        [Fact]
        public async Task AcademicDegrees_and_LinguisticCommunities_are_managed()
        {
            var client = await SignedIn();
            await Post(client, "api/MELRATRAAcademicas/Create", new { melratraAcademica = new { idAcademica = "LIC", grado = "Licenciatura" } });
            await Post(client, "api/MELRATRAAcademicas/Create", new { melratraAcademica = new { idAcademica = "MAE", grado = "Maestría" } });
            await Post(client, "api/MELRATRAAcademicas/Edit", new { melratraAcademica = new { idAcademica = "MAE", grado = "Maestría en Ciencias" } });
            Assert.Equal("Maestría en Ciencias", (await Get(client, "api/MELRATRAAcademicas/Details?IdAcademica=MAE")).GetProperty("grado").GetString());
            await Post(client, "api/MELRATRAAcademicas/Delete", new { idAcademica = "LIC" });
            // Single over the whole list holds only because this test is the only one writing
            // degrees.
            Assert.Single((await Get(client, "api/MELRATRAAcademicas/List")).EnumerateArray());

            await Post(client, "api/MELRATRAComunidades/Create", new { melratraComunidad = new { idComunidad = "KIC", comunidadLengua = "K'iche'" } });
            await Post(client, "api/MELRATRAComunidades/Create", new { melratraComunidad = new { idComunidad = "MAM", comunidadLengua = "Mam" } });
            await Post(client, "api/MELRATRAComunidades/Edit", new { melratraComunidad = new { idComunidad = "MAM", comunidadLengua = "Mam (Huehuetenango)" } });
            Assert.Equal("Mam (Huehuetenango)", (await Get(client, "api/MELRATRAComunidades/Details?IdComunidad=MAM")).GetProperty("comunidadLengua").GetString());
            await Post(client, "api/MELRATRAComunidades/Delete", new { idComunidad = "KIC" });
            // Likewise, only the MAM community is left after KIC is deleted.
            Assert.Single((await Get(client, "api/MELRATRAComunidades/List")).EnumerateArray());
        }

        [Fact]
        public async Task BudgetLines_are_created_and_deleted()
        {
            var client = await SignedIn();
            await Post(client, "api/MELRATRARenglones/Create", new { melratraRenglon = new { idRenglon = "011", renglon = "Personal permanente" } });
            await Post(client, "api/MELRATRARenglones/Create", new { melratraRenglon = new { idRenglon = "029", renglon = "Otras remuneraciones" } });
            // Counts the whole budget-line table, so this expects no other test to add lines.
            Assert.Equal(2, Factory.Db(db => db.MELRATRARenglon.Count()));

            await Post(client, "api/MELRATRARenglones/Delete", new { idRenglon = "011" });
            Assert.Equal("029", Factory.Db(db => db.MELRATRARenglon.Single().IdRenglon));
        }
    }
}
