/*
 * Exercises the current-account movement endpoints and the reports built on them, checking each
 * change against the balance read back with Saldo. Each test signs in, seeds the account and
 * transaction types it needs, opens accounts with a starting amount and posts movements. The
 * expected balances therefore follow from those amounts and each transaction type's sign. Some
 * checks read the database through Factory.Db to see state the API does not return. Client ids
 * come from NewId, and results are filtered by them, so accounts with the same number from other
 * tests stay out.
 */
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Domain;

namespace Tests
{
    /// <summary>Movements and the balance they move, agreement payments, statements and the movement and enrolment reports.</summary>
    public class MovementTests : CurrentAccountTest
    {
        public MovementTests(ApiFactory factory) : base(factory) { }

        [Fact]
        public async Task Movements_move_the_balance_when_created_annulled_edited_and_deleted()
        {
            var client = await SignedIn();
            await CommonTypes(client);
            var cliente = NewId();
            // The account opens at 500, and the final delete brings the balance back to exactly
            // this figure.
            await Account(client, cliente, "41-01-2031", 41, 500);

            await Movement(client, cliente, "41-01-2031", 401, "B1", "2031-03-15T00:00:00", 200);
            await Movement(client, cliente, "41-01-2031", 10, "B2", "2031-03-20T00:00:00", 150);
            // Type 401 adds and type 10 subtracts: 500 + 200 − 150 = 550.
            Assert.Equal(550, await Saldo(client, cliente, "41-01-2031"));
            // An unknown transaction type has no sign: the movement is kept and the balance stays.
            await Movement(client, cliente, "41-01-2031", 499, "B3", "2031-03-21T00:00:00", 30);
            Assert.Equal(550, await Saldo(client, cliente, "41-01-2031"));
            // Account 99-99 does not exist, so the create is refused with 400.
            var unknown = await client.PostAsJsonAsync("api/CCTMovimientos/Create", new { cctMovimiento = Movimiento(cliente, "99-99", 401, "B4", "2031-03-21T00:00:00", 30) });
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            Assert.Contains("Cuenta no encontrada", await unknown.Content.ReadAsStringAsync());

            var mine = (await Get(client, "api/CCTMovimientos/List")).EnumerateArray().Where(x => x.GetProperty("idCliente").GetString() == cliente).ToList();
            // B1, B2 and the unsigned B3 are stored; the refused 99-99 movement is not.
            Assert.Equal(3, mine.Count);
            var b2 = mine.Single(x => x.GetProperty("numeroTransaccion").GetString() == "B2").GetProperty("id").GetInt32();
            // Details finds a single movement by client, account, type, number and date taken
            // together.
            var details = await Get(client, $"api/CCTMovimientos/Details?IdCliente={cliente}&Cuenta=41-01-2031&CodigoTipoTransaccion=10&NumeroTransaccion=B2&Fecha=2031-03-20T00:00:00");
            Assert.Equal(150, details.GetProperty("valor").GetDecimal());

            // The status change is checked in the database, where B2 now reads AN. An id of -1 is
            // refused with 400.
            await Post(client, "api/CCTMovimientos/Update", new { id = b2, estatus = "AN" });
            Assert.Equal("AN", Factory.Db(db => db.CCTMovimiento.Single(x => x.Id == b2).EstatusMovimiento));
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/CCTMovimientos/Update", new { id = -1, estatus = "AN" })).StatusCode);

            // Editing takes the stored movement's value off the balance.
            var b1 = mine.Single(x => x.GetProperty("numeroTransaccion").GetString() == "B1").GetProperty("id").GetInt32();
            await Post(client, "api/CCTMovimientos/Edit", new { cctMovimiento = new { id = b1, idCliente = cliente, cuenta = "41-01-2031", codigoTipoTransaccion = 401, numeroTransaccion = "B1", fecha = "2031-03-15T00:00:00", valor = 200, estatusMovimiento = "AN" } });
            // Traced: 550 − 200 = 350. This also shows that the earlier status change on B2 left
            // the balance at 550.
            Assert.Equal(350, await Saldo(client, cliente, "41-01-2031"));

            // Delete names the movement by client, account, type and number, with no date.
            // Removing the 150 payment gives 350 + 150 = 500 and drops the row.
            await Post(client, "api/CCTMovimientos/Delete", new { idCliente = cliente, cuenta = "41-01-2031", codigoTipoTransaccion = 10, numeroTransaccion = "B2" });
            Assert.Equal(500, await Saldo(client, cliente, "41-01-2031"));
            Assert.False(Factory.Db(db => db.CCTMovimiento.Any(x => x.Id == b2)));
            // An account that does not exist is refused with 400.
            var noAccount = await client.PostAsJsonAsync("api/CCTMovimientos/Delete", new { idCliente = cliente, cuenta = "99-99", codigoTipoTransaccion = 10, numeroTransaccion = "B2" });
            Assert.Equal(HttpStatusCode.BadRequest, noAccount.StatusCode);
        }

        [Fact]
        public async Task An_agreement_is_paid_once_and_for_its_whole_amount()
        {
            var client = await SignedIn();
            await CommonTypes(client);
            var entidad = "E-" + NewId();
            var edition = Edition("88-01", "88-01-2031");
            // Seeds the paying entity and its agreement of 5000 for the edition straight into the
            // database, before any request.
            Factory.Db(db =>
            {
                db.MELRATRAEntidad.Add(new MELRATRAEntidad { IdEntidad = entidad, Entidad = "Ministerio" });
                db.CATConvenios.Add(new CATConvenios { MELRATRAEntidadIdEntidad = entidad, CodigoInstitucional = "CONV-" + entidad, Monto = 5000, CATEdicionesId = edition });
                return db.SaveChanges();
            });
            // The agreement's account code is its CodigoInstitucional, and the account opens at
            // the agreement amount.
            await Account(client, entidad, "CONV-" + entidad, 42, 5000);
            // The payment carries no transaction type or date; the stored movement later shows
            // type 10.
            object Payment(decimal valor, string boleta) => new { cctMovimiento = new { idCliente = entidad, cuenta = "CONV-" + entidad, numeroTransaccion = boleta, valor } };

            // A payment of 4000 against an agreement of 5000 is refused with the mismatch message.
            var wrong = await client.PostAsJsonAsync("api/CCTMovimientos/CreateMovementEntity", Payment(4000, "778899"));
            Assert.Equal("El valor no coincide con el total del convenio", await wrong.Content.ReadAsStringAsync());
            await Post(client, "api/CCTMovimientos/CreateMovementEntity", Payment(5000, "778899"));
            // 5000 − 5000 = 0. The agreement is then marked paid and keeps the slip number as its
            // accounting document.
            Assert.Equal(0, await Saldo(client, entidad, "CONV-" + entidad));
            var convenio = Factory.Db(db => db.CATConvenios.Single(x => x.MELRATRAEntidadIdEntidad == entidad));
            Assert.True(convenio.Pagado);
            Assert.Equal("778899", convenio.DocumentoContable);
            Assert.Equal(10, Factory.Db(db => db.CCTMovimiento.Single(x => x.IdCliente == entidad).CodigoTipoTransaccion));
            // A second full payment with a new slip number is refused because the agreement is
            // already paid.
            var again = await client.PostAsJsonAsync("api/CCTMovimientos/CreateMovementEntity", Payment(5000, "778900"));
            Assert.Equal("El convenio ya se encuentra pagado", await again.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task The_statement_keeps_a_running_balance_that_restarts_at_the_opening_balance()
        {
            var client = await SignedIn();
            await CommonTypes(client);
            var cliente = NewId();
            // The account's own starting amount of 1 does not enter the running balance below.
            await Account(client, cliente, "41-01-2031", 41, 1);
            // Movements are posted out of date order so that the statement's date sorting can be
            // seen.
            await Movement(client, cliente, "41-01-2031", 401, "C1", "2031-03-05T00:00:00", 100);
            await Movement(client, cliente, "41-01-2031", 1, "S1", "2031-03-01T00:00:00", 300);
            await Movement(client, cliente, "41-01-2031", 10, "P1", "2031-03-10T00:00:00", 120);

            var lines = (await Get(client, $"api/CCTMovimientos/DetailCCTMovimiento?IdCliente={cliente}&Cuenta=41-01-2031")).EnumerateArray().ToList();
            Assert.Equal(new[] { 1, 401, 10 }, lines.Select(x => x.GetProperty("tipoTransaccion").GetInt32()));
            // Sorted by date: S1 on 1 March sets the running balance to 300, C1 adds 100 to reach
            // 400, and P1 takes off 120 to reach 280.
            Assert.Equal(new decimal[] { 300, 400, 280 }, lines.Select(x => x.GetProperty("saldoActual").GetDecimal()));
            // Dates come back formatted as dd/MM/yyyy.
            Assert.Equal("10/03/2031", lines[2].GetProperty("fecha").GetString());
            // An unknown account yields an empty list, not an error.
            Assert.Empty((await Get(client, $"api/CCTMovimientos/DetailCCTMovimiento?IdCliente={cliente}&Cuenta=00")).EnumerateArray());
        }

        [Fact]
        public async Task Movements_are_summed_by_account_type_and_transaction_type_in_a_date_range()
        {
            var client = await SignedIn();
            // The account type 43 and the transaction types 402 (sign 1) and 403 (sign -1) are
            // created here rather than taken from CommonTypes.
            await AccountType(client, 43, "Posgrado Demo", "D");
            await TransactionType(client, 402, "POSGRADO DEMO", "1");
            await TransactionType(client, 403, "PAGO POSGRADO DEMO", "-1");
            var cliente = NewId();
            await Account(client, cliente, "43-01-2032", 43, 1);
            await Movement(client, cliente, "43-01-2032", 402, "D1", "2032-03-15T00:00:00", 500);
            await Movement(client, cliente, "43-01-2032", 403, "D2", "2032-03-20T00:00:00", 200);
            await Movement(client, cliente, "43-01-2032", 403, "D3", "2032-04-20T00:00:00", 100);

            // The form's dates are dd/MM/yyyy, and the range from 1 March to 30 April holds all
            // three movements.
            var summary = (await Post(client, "api/CCTMovimientos/ListByDateRange", new { _Form = new { fechaInicial = "01/03/2032", fechaFinal = "30/04/2032", tipoCuenta = "Posgrado Demo" } })).EnumerateArray().Single();
            Assert.Equal("01/03/2032", summary.GetProperty("fechaInicial").GetString());
            var cuenta = summary.GetProperty("cuentas").EnumerateArray().Single();
            // totalCargos is the signed sum of the movements: 500 − 200 − 100 = 200.
            Assert.Equal(("Posgrado Demo", 200m), (cuenta.GetProperty("tipo").GetString(), cuenta.GetProperty("totalCargos").GetDecimal()));
            var tipos = cuenta.GetProperty("transacciones").EnumerateArray().OrderBy(x => x.GetProperty("tipo").GetString())
                .Select(x => (x.GetProperty("tipo").GetString(), x.GetProperty("total").GetDecimal(), x.GetProperty("movimientos").GetArrayLength()));
            // Movements are grouped by type name, which comes back in title case rather than the
            // capitals it was created with. Payments total −300 over two movements; the charge
            // totals 500 over one.
            Assert.Equal(new[] { ("Pago Posgrado Demo", -300m, 2), ("Posgrado Demo", 500m, 1) }, tipos);

            // Only an end date: the movements up to it.
            var upTo = await Post(client, "api/CCTMovimientos/ListByDateRange", new { _Form = new { fechaFinal = "31/03/2032", tipoCuenta = "Posgrado Demo" } });
            // Up to 31 March: 500 − 200 = 300, because the April payment falls outside the range.
            Assert.Equal(300m, upTo[0].GetProperty("cuentas")[0].GetProperty("totalCargos").GetDecimal());
            // A body with no _Form at all still goes through Post, the helper these tests use for
            // calls that succeed.
            await Post(client, "api/CCTMovimientos/ListByDateRange", new { });
            // A 2033 range, an unknown account type and an unknown movement type each find
            // nothing, and all three return the same message.
            foreach (var form in new object[] { new { fechaInicial = "01/01/2033", fechaFinal = "31/01/2033" }, new { tipoCuenta = "Sin Tipo" }, new { tipoMovimiento = "SIN TIPO" } })
            {
                var empty = await client.PostAsJsonAsync("api/CCTMovimientos/ListByDateRange", new { _Form = form });
                Assert.Equal("No se encontraron movimientos relacionados con el filtro.", await empty.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task The_signed_in_user_lists_the_balance_of_each_of_their_accounts()
        {
            var (client, user) = await SignUp();
            await CommonTypes(client);
            var id = user.GetProperty("id").GetString();
            // The last argument becomes the account's description in the list.
            await Account(client, id, "41-01-2031", 41, 500, "Diplomado A");
            await Account(client, id, "42-01-2031", 42, 75.5m, "Convenio A");
            // This account belongs to another client under the same number, so it must not appear
            // in the signed-in user's list.
            await Account(client, NewId(), "41-01-2031", 41, 900);

            var accounts = (await Get(client, "api/CCTMovimientos/ListByUser")).EnumerateArray().ToList();
            // The ids are expected to be 1 and 2, in account order.
            Assert.Equal(new[] { 1, 2 }, accounts.Select(x => x.GetProperty("id").GetInt32()));
            Assert.Equal(new[] { "41-01-2031", "42-01-2031" }, accounts.Select(x => x.GetProperty("cuenta").GetString()));
            // With no movements posted, the balance equals the opening amount.
            Assert.Equal(75.5m, accounts[1].GetProperty("saldo").GetDecimal());
            Assert.Equal("Convenio A", accounts[1].GetProperty("descripcion").GetString());
        }

        [Fact]
        public async Task The_payments_report_filters_by_dates_and_free_text()
        {
            var client = await SignedIn();
            await CommonTypes(client);
            var cliente = NewId();
            // The DPI, NIT and surname all carry the client id, so free text containing that id
            // matches this person.
            Person(cliente, "DPI" + cliente, "NIT" + cliente, "Jacinto", "Ixcoy" + cliente);
            await Account(client, cliente, "41-01-2031", 41, 500);
            // R1 is at 09:30: inside the day, but after midnight.
            await Movement(client, cliente, "41-01-2031", 10, "R1", "2031-04-14T09:30:00", 100);
            await Movement(client, cliente, "41-01-2031", 10, "R2", "2031-04-20T00:00:00", 50);

            // Empty dates put no date limit on the search. The lowercase text still matches the
            // capitalised surname, so matching ignores case.
            var all = await Post(client, "api/CuentaCorriente/CCTMovimiento/ReportByString", new { _Form = new { fechaInicial = "", fechaFinal = "", cadena = "ixcoy" + cliente } });
            Assert.Equal(new[] { "R1", "R2" }, all.EnumerateArray().Select(x => x.GetProperty("numeroBoleta").GetString()).OrderBy(x => x));
            // With both ends set to 14 April, R1 at 09:30 is still included, so the end date
            // covers the whole day; R2 on 20 April falls out.
            var day = (await Post(client, "api/CuentaCorriente/CCTMovimiento/ReportByString", new { _Form = new { fechaInicial = "2031-04-14", fechaFinal = "2031-04-14", cadena = cliente } })).EnumerateArray().Single();
            // nombre joins the names and the surname with a space.
            Assert.Equal("Jacinto Ixcoy" + cliente, day.GetProperty("nombre").GetString());
            Assert.Equal("NIT" + cliente, day.GetProperty("nit").GetString());

            var bad = await client.PostAsJsonAsync("api/CuentaCorriente/CCTMovimiento/ReportByString", new { _Form = new { fechaInicial = "2031-13-45", fechaFinal = "", cadena = "" } });
            // A month of 13 is rejected with this text.
            Assert.Equal("Formato de fecha de inicio incorrecto", await bad.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task The_enrolment_report_finds_text_in_any_field_even_where_others_are_empty()
        {
            var client = await SignedIn();
            await CommonTypes(client);
            var cliente = (await SignUp()).user.GetProperty("id").GetString();
            // The NIT is passed as null, so one searchable field is empty.
            Person(cliente, "7162534450803", null, "Tomasa", "Chávez");
            var first = Edition("89-01", "89-01-2031");
            var second = Edition("89-02", "89-02-2031");
            Factory.Db(db =>
            {
                // Each enrolment names an institution that embeds the client id, so a search by
                // that id can find both.
                foreach (var (edicion, institucion) in new[] { (first, "Contraloría " + cliente), (second, "Ministerio " + cliente) })
                    db.CATInscripciones.Add(new CATInscripciones { AppUserId = cliente, CATEdicionesId = edicion, Institucion = institucion, Activo = true });
                return db.SaveChanges();
            });
            await Account(client, cliente, "89-01-2031", 41, 100);
            await Account(client, cliente, "89-02-2031", 41, 200);

            // Upper case without the accent still finds "Contraloría", so matching ignores case
            // and accents. Only the first enrolment matches.
            var rows = await Post(client, "api/CuentaCorriente/Inscriptions/InscriptionReport", new { _Form = new { iconsulta = "CONTRALORIA " + cliente } });
            var row = rows.EnumerateArray().Single();
            Assert.Equal(first, row.GetProperty("ediciones").GetInt32());
            Assert.Equal("Tomasa", row.GetProperty("nombre").GetString());
            var both = (await Post(client, "api/CuentaCorriente/Inscriptions/InscriptionReport", new { _Form = new { iconsulta = cliente } })).EnumerateArray();
            // Searching by the client id finds both enrolments, each paired with the account of
            // its own edition.
            Assert.Equal(new[] { (first, "89-01-2031"), (second, "89-02-2031") }, both.Select(x => (x.GetProperty("ediciones").GetInt32(), x.GetProperty("cuenta").GetString())).OrderBy(x => x.Item1));
        }
    }
}
