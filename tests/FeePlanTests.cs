/*
 * Drives the fee-plan endpoints through an HTTP client. Plans are created for two editions, then
 * read back through the list, per-edition, detailed and dues views. One plan is edited and one is
 * deleted. Plan shapes each request body, and later steps reuse the plan id and registration date
 * read from earlier responses, so the steps only work in the order written.
 */
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>The fee plans of an edition and the dues read from them.</summary>
    public class FeePlanTests : CurrentAccountTest
    {
        public FeePlanTests(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// Wraps the fields under cctPlanCuotas. On create, id and fechaRegistro keep their
        /// defaults; the edit passes the stored id and the registration date that the list
        /// returned.
        /// </summary>
        private static object Plan(int edicion, int tipo, decimal monto, int id = 0, string fechaRegistro = "0001-01-01") => new
        {
            cctPlanCuotas = new { id, monto, codigoTipoTransaccion = tipo, fechaCobroProgramado = "2031-02-01", aplicaenInscripcion = "S", procesoCargosAplicado = "N", catEdicionesId = edicion, fechaRegistro }
        };

        [Fact]
        public async Task Fee_plans_are_created_edited_read_as_dues_and_deleted()
        {
            var (client, user) = await SignUp();
            await CommonTypes(client);
            // Links a person record to the signed-up user, so "Lucía Pop" is the registering user
            // that the detail and dues views report.
            Person(user.GetProperty("id").GetString(), "1234567890101", "1234567-9", "Lucía", "Pop");
            var edition = Edition("86-01", "86-01-2031", "Primera 2031");
            var other = Edition("86-02", "86-02-2031");
            await Post(client, "api/CCTPlanCuota/Create", Plan(edition, 1, 350));
            await Post(client, "api/CCTPlanCuota/Create", Plan(edition, 401, 200));
            // The second edition's plan shows that per-edition queries leave other editions out:
            // the list below returns two rows, not three.
            await Post(client, "api/CCTPlanCuota/Create", Plan(other, 401, 90));

            var plans = (await Get(client, $"api/CCTPlanCuota/ListByCourse?CATEdicionId={edition}")).EnumerateArray().ToList();
            // Type 1 is expected to read as SALDO INICIAL and type 401 as CARGO CURSO, in creation
            // order.
            Assert.Equal(new[] { "SALDO INICIAL", "CARGO CURSO" }, plans.Select(x => x.GetProperty("tipoTransaccion").GetString()));
            Assert.Equal("Curso 86-01", plans[0].GetProperty("curso").GetString());
            var fee = plans[0].GetProperty("id").GetInt32();
            Assert.Contains((await Get(client, "api/CCTPlanCuota/List")).EnumerateArray(), x => x.GetProperty("id").GetInt32() == fee);

            var registered = plans[0].GetProperty("fechaRegistro").GetString();
            await Post(client, "api/CCTPlanCuota/Edit", Plan(edition, 1, 375, fee, registered));
            Assert.Equal(375, (await Get(client, $"api/CCTPlanCuota/DetailedByEdition?CATEdicionId={edition}"))[0].GetProperty("arancel").GetDecimal());
            var missing = await client.GetAsync($"api/CCTPlanCuota/DetailedByEdition?CATEdicionId={other}");
            // The second edition holds a type-401 plan, yet this query still answers with this
            // plain-text not-found body.
            Assert.Equal("No se encontro informacion asociada a la consulta", await missing.Content.ReadAsStringAsync());

            var details = (await Get(client, $"api/CCTPlanCuota/Details?CATCursoId=0&CATEdicionId={edition}")).EnumerateArray().ToList();
            // The names are sorted before comparing, so the assertion holds whatever order Details
            // returns them in.
            Assert.Equal(new[] { "CARGO CURSO", "SALDO INICIAL" }, details.Select(x => x.GetProperty("transaccion").GetString()).OrderBy(x => x));
            var charge = details.Single(x => x.GetProperty("monto").GetDecimal() == 200);
            Assert.Equal("Primera 2031", charge.GetProperty("edicion").GetString());
            Assert.Equal("86-01-2031", charge.GetProperty("cuenta").GetString());
            Assert.Equal("Lucía Pop", charge.GetProperty("usuarioRegistra").GetString());

            // Dues are matched by the edition's account code, which is the second argument given
            // to Edition.
            var dues = (await Get(client, "api/CCTPlanCuota/DetailDuesList")).EnumerateArray().Where(x => x.GetProperty("cuenta").GetString() == "86-01-2031").ToList();
            Assert.Equal(new[] { 1, 401 }, dues.Select(x => x.GetProperty("codigoTransaccion").GetInt32()));
            // 375 rather than the created 350 shows that the edit reached the dues.
            Assert.Equal(375, dues[0].GetProperty("monto").GetDecimal());
            Assert.Equal("Lucía Pop", dues[1].GetProperty("nombreCompletoUsuarioRegistra").GetString());

            // The plan id travels in the field named catCursoId. Afterwards one plan is left, and
            // deleting the same id again answers 404.
            await Post(client, "api/CCTPlanCuota/Delete", new { catCursoId = fee, catEdicionId = edition });
            Assert.Single((await Get(client, $"api/CCTPlanCuota/ListByCourse?CATEdicionId={edition}")).EnumerateArray());
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/CCTPlanCuota/Delete", new { catCursoId = fee, catEdicionId = edition })).StatusCode);
        }
    }
}
