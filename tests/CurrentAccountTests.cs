/*
 * Exercises the current-account endpoints over HTTP against the test host, with a shared base
 * class that seeds the transaction and account types and builds request bodies for accounts and
 * movements. Types go through the API but are created only when the database lacks them, so every
 * test can call CommonTypes first without clashing with the others. People and course editions are
 * written straight to the database through Factory.Db. Each test takes a fresh client id from
 * NewId and filters shared lists by it. It then checks creation, listing, totals, the balance
 * report, transaction types by course and vouchers against the JSON each endpoint returns.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Domain;

namespace Tests
{
    /// <summary>What the current-account tests share: types, accounts, movements, people and editions.</summary>
    public abstract class CurrentAccountTest : ApiTest
    {
        protected CurrentAccountTest(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, and the first 10 are kept, so each
        /// test gets a short client id that is very unlikely to match one left by another test.
        /// </summary>
        protected static string NewId() => Guid.NewGuid().ToString("N")[..10];

        protected async Task TransactionType(HttpClient client, int code, string descripcion, string operacion)
        {
            // Types are global rows that all tests share, so the lookup makes a second call for
            // the same code post nothing, and the first description wins.
            if (Factory.Db(db => db.CCTTiposDeTransaccion.Any(x => x.CodigoTipoTransaccion == code))) return;
            // Only the code, description and operacion vary between calls; every other field is
            // the same for all types seeded here.
            await Post(client, "api/CCTTiposDeTransacciones/Create", new { cctTiposDeTransaccion = new { codigoTipoTransaccion = code, descripcion, operacion,
                automatica = "N", documentoAmpara = "R", generaComision = "N", porcentaje = 1, valorFijo = 1, operador = "+", tipoDoc = "1", imprimeRecibo = "S" } });
        }

        protected async Task AccountType(HttpClient client, int code, string descripcion, string creditoDebito)
        {
            // Same guard as TransactionType: an account type code that already exists is left as
            // it is.
            if (Factory.Db(db => db.CCTTiposDeCuenta.Any(x => x.CodigoTipoCuenta == code))) return;
            await Post(client, "api/CCTTiposDeCuentas/Create", new { cctTiposDeCuenta = new { codigoTipoCuenta = code, descripcion, creditoDebito } });
        }

        /// <summary>Types 1 (opening balance, +), 10 (payment, -) and 401 (course charge, +), which the handlers name.</summary>
        protected async Task CommonTypes(HttpClient client)
        {
            await TransactionType(client, 1, "SALDO INICIAL", "1");
            await TransactionType(client, 10, "PAGO", "-1");
            await TransactionType(client, 401, "CARGO CURSO", "1");
            // The "D" on type 41 and the "C" on type 42 are what the balance report uses: accounts
            // of 500 and 250 on type 41 add up to a debit total of 750, and one of 100 on type 42
            // gives a credit total of 100.
            await AccountType(client, 41, "Diplomado Uno", "D");
            await AccountType(client, 42, "Convenio Uno", "C");
        }

        /// <summary>
        /// Create and Edit share this body. Both saldoInicial and saldoActual start at saldo, and
        /// limiteDeCredito is 1 because the first test shows that a zero limit gets a 400.
        /// </summary>
        protected static object Cuenta(string idCliente, string cuenta, int tipo, decimal saldo, string descripcion = "Cuenta de curso") => new
        {
            idCliente, cuenta, codigoTipoCuenta = tipo, fechaApertura = "2031-01-10", saldoInicial = saldo, saldoActual = saldo,
            descripcion, limiteDeCredito = 1, diasPlazo = 30
        };

        protected static Task<JsonElement> Account(HttpClient client, string idCliente, string cuenta, int tipo, decimal saldo, string descripcion = "Cuenta de curso")
            => Post(client, "api/CCTCuentas/Create", new { cctCuenta = Cuenta(idCliente, cuenta, tipo, saldo, descripcion) });

        /// <summary>
        /// Status defaults to "AC" and the accounting document number is fixed at 1001; Movement
        /// always posts with that default status.
        /// </summary>
        protected static object Movimiento(string idCliente, string cuenta, int tipo, string numero, string fecha, decimal valor, string estatus = "AC") => new
        {
            idCliente, cuenta, codigoTipoTransaccion = tipo, numeroTransaccion = numero, fecha, valor, estatusMovimiento = estatus, numeroDeDocumentoContable = 1001
        };

        protected static Task<JsonElement> Movement(HttpClient client, string idCliente, string cuenta, int tipo, string numero, string fecha, decimal valor)
            => Post(client, "api/CCTMovimientos/Create", new { cctMovimiento = Movimiento(idCliente, cuenta, tipo, numero, fecha, valor) });

        /// <summary>
        /// Reads the account's current balance from Details, which finds the account by client id
        /// and account number together.
        /// </summary>
        protected static async Task<decimal> Saldo(HttpClient client, string idCliente, string cuenta)
            => (await Get(client, $"api/CCTCuentas/Details?IdCliente={idCliente}&Cuenta={cuenta}")).GetProperty("saldoActual").GetDecimal();

        /// <summary>
        /// The lambda returns the SaveChanges row count only so that Factory.Db has a value to
        /// return; Person discards it.
        /// </summary>
        protected void Person(string id, string dpi, string nit, string nombres, string apellidos) => Factory.Db(db =>
        {
            db.SGPersona.Add(new SGPersona { AppUserId = id, DPI = dpi, NIT = nit, Nombres = nombres, Apellidos = apellidos, CATDelegacionId = 1 });
            return db.SaveChanges();
        });

        /// <summary>A course with this code and one edition whose account is codigoCuenta; the edition's Id.</summary>
        protected int Edition(string codigoCurso, string codigoCuenta, string nombre = "Primera") => Factory.Db(db =>
        {
            // Only the edition is added, but EF Core inserts the new course with it through the
            // navigation property. After SaveChanges both generated ids are filled in, so
            // edicion.Id can be returned.
            var curso = new CATCursos { CodigoCurso = codigoCurso, Nombre = "Curso " + codigoCurso, is_active = true };
            var edicion = new CATEdiciones { CATCursos = curso, NumeroEdicion = 1, CodigoCuenta = codigoCuenta, NombreEdicion = nombre, Year = 2031, LimiteCupo = 30 };
            db.CATEdiciones.Add(edicion);
            db.SaveChanges();
            return edicion.Id;
        });
    }

    /// <summary>Accounts, balances, the balance report, the transaction types of a course and vouchers.</summary>
    public class CurrentAccountTests : CurrentAccountTest
    {
        public CurrentAccountTests(ApiFactory factory) : base(factory) { }

        [Fact]
        public async Task Accounts_are_created_listed_edited_and_deleted()
        {
            var client = await SignedIn();
            await CommonTypes(client);
            var cliente = NewId();
            await Account(client, cliente, "41-01-2031", 41, 500);
            await Account(client, cliente, "41-02-2031", 41, 0);
            // This posts directly rather than through Post, so the status code can be read. The
            // body differs from Cuenta only by a credit limit of 0, which must be refused.
            var zero = await client.PostAsJsonAsync("api/CCTCuentas/Create", new { cctCuenta = new { idCliente = cliente, cuenta = "41-03-2031", codigoTipoCuenta = 41, fechaApertura = "2031-01-10", saldoInicial = 1, saldoActual = 1, descripcion = "x", limiteDeCredito = 0, diasPlazo = 30 } });
            Assert.Equal(HttpStatusCode.BadRequest, zero.StatusCode);

            // The list holds accounts from every test, so only this client's accounts are kept.
            var mine = (await Get(client, "api/CCTCuentas/List")).EnumerateArray().Where(x => x.GetProperty("idCliente").GetString() == cliente);
            // Sorting makes the comparison independent of list order. The missing 41-03-2031 also
            // shows that the refused account was not stored.
            Assert.Equal(new[] { "41-01-2031", "41-02-2031" }, mine.Select(x => x.GetProperty("cuenta").GetString()).OrderBy(x => x));

            // The edit changes the description and sets the balance from 0 to 320, and Details
            // must show both changes.
            await Post(client, "api/CCTCuentas/Edit", new { cctCuenta = Cuenta(cliente, "41-02-2031", 41, 320, "Diplomado en auditoría") });
            var edited = await Get(client, $"api/CCTCuentas/Details?IdCliente={cliente}&Cuenta=41-02-2031");
            Assert.Equal("Diplomado en auditoría", edited.GetProperty("descripcion").GetString());
            Assert.Equal(320, edited.GetProperty("saldoActual").GetDecimal());

            await Post(client, "api/CCTCuentas/Delete", new { idCliente = cliente, cuenta = "41-01-2031" });
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/CCTCuentas/Details?IdCliente={cliente}&Cuenta=41-01-2031")).StatusCode);
            // A second delete of the same account gives 404, just as Details does once the account
            // is gone.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/CCTCuentas/Delete", new { idCliente = cliente, cuenta = "41-01-2031" })).StatusCode);
        }

        [Fact]
        public async Task Accounts_with_a_balance_are_listed_by_entity_and_user_and_add_up_to_the_debt()
        {
            var client = await SignedIn();
            await CommonTypes(client);
            var cliente = NewId();
            await Account(client, cliente, "41-01-2031", 41, 500);
            await Account(client, cliente, "41-02-2031", 41, 250);
            await Account(client, cliente, "42-01-2031", 42, -80);

            // An empty Account returns every account of the client that qualifies; only two of the
            // three come back, and the third is the type 42 account at -80.
            var byEntity = await Get(client, $"api/CCTCuentas/ListAccountsByEntitity?Id={cliente}&Account=");
            Assert.Equal(2, byEntity.GetArrayLength());
            Assert.Equal("41-02-2031", (await Get(client, $"api/CCTCuentas/ListAccountsByEntitity?Id={cliente}&Account=41-02-2031"))[0].GetProperty("cuenta").GetString());
            Assert.Equal(2, (await Get(client, $"api/CCTCuentas/ListAccountsByUser?AppUserId={cliente}")).GetArrayLength());
            // The debt is 750 = 500 + 250, so the -80 account on type 42 is not netted against it.
            Assert.Equal(750, (await Get(client, $"api/CCTCuentas/BalancexUser?alumnoId={cliente}"))[0].GetProperty("deuda").GetDecimal());
            // An unknown client still gets one row, with a debt of 0, rather than an empty array.
            Assert.Equal(0, (await Get(client, "api/CCTCuentas/BalancexUser?alumnoId=nadie"))[0].GetProperty("deuda").GetDecimal());
        }

        [Fact]
        public async Task The_balance_report_groups_the_searched_accounts_by_type_as_debit_or_credit()
        {
            var client = await SignedIn();
            await CommonTypes(client);
            var cliente = NewId();
            // The DPI is "DPI" followed by the client id. The report search below uses lowercase
            // "dpi", so the match must ignore case.
            Person(cliente, "DPI" + cliente, null, "Rosa", "Tzul");
            await Account(client, cliente, "41-01-2031", 41, 500, "Diplomado A");
            await Account(client, cliente, "41-02-2031", 41, 250, "Diplomado B");
            await Account(client, cliente, "42-01-2031", 42, 100, "Convenio A");

            // Single checks that the report comes back as exactly one summary object holding every
            // matched account.
            var report = (await Get(client, "api/CCTCuentas/ReportBalance?ValorBusqueda=dpi" + cliente)).EnumerateArray().Single();
            Assert.Equal(3, report.GetProperty("numeroDeRegistros").GetInt32());
            Assert.Equal(750, report.GetProperty("saldoTotalDebito").GetDecimal());
            Assert.Equal(100, report.GetProperty("saldoTotalCredito").GetDecimal());
            // The report date is today's local date in dd/MM/yyyy format, not an account's opening
            // date.
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), report.GetProperty("fecha").GetString());
            // Groups are named by the account type's description, so "Convenio Uno" is the group
            // for type 42.
            var credit = report.GetProperty("balancesByType").EnumerateArray().Single(x => x.GetProperty("tipoDeCuenta").GetString() == "Convenio Uno");
            Assert.Equal(100, credit.GetProperty("totalCredito").GetDecimal());
            var line = credit.GetProperty("balanceDetalle")[0];
            // The line's name joins the person's first names and surnames with one space.
            Assert.Equal("Rosa Tzul", line.GetProperty("nombre").GetString());
            Assert.Equal("Convenio A", line.GetProperty("descripcion").GetString());
            Assert.Equal(0, line.GetProperty("debito").GetDecimal());

            // A search that matches nothing still returns one report, with zero records.
            var none = (await Get(client, "api/CCTCuentas/ReportBalance?ValorBusqueda=no-existe-" + cliente))[0];
            Assert.Equal(0, none.GetProperty("numeroDeRegistros").GetInt32());
        }

        [Fact]
        public async Task The_transaction_types_of_a_course_come_from_its_account_type()
        {
            var client = await SignedIn();
            await CommonTypes(client);
            // The course code "87-01" and the edition account "87-01-2031" both begin with 87, the
            // account type linked to transaction types below. Nothing else ties the course to that
            // type.
            var edition = Edition("87-01", "87-01-2031");
            var course = Factory.Db(db => db.CATEdiciones.Single(x => x.Id == edition).CATCursosId);
            // These links make transaction types 10 and 401 the ones allowed for account type 87.
            await Post(client, "api/CCTTiposTransXTipoCtas/Create", new { cctTiposTransXTipoCta = new { codigoTipoCuenta = 87, codigoTipoTransaccion = 10 } });
            await Post(client, "api/CCTTiposTransXTipoCtas/Create", new { cctTiposTransXTipoCta = new { codigoTipoCuenta = 87, codigoTipoTransaccion = 401 } });

            // Tipo=codigo passes the account type directly, and Tipo=id passes the course id. Both
            // lookups must give the same two types, 10 and 401.
            foreach (var query in new[] { "Account=87&Tipo=codigo", $"Account={course}&Tipo=id" })
            {
                var types = await Get(client, "api/CCTTiposTransXTipoCtas/GetTransactionByTypeAccount?" + query);
                Assert.Equal(new[] { 10, 401 }, types.EnumerateArray().Select(x => x.GetProperty("id").GetInt32()).OrderBy(x => x));
                Assert.Contains(types.EnumerateArray(), x => x.GetProperty("descripcion").GetString() == "CARGO CURSO");
            }
            // With Tipo=id, a course id of 0 gives this plain-text body instead of a JSON list.
            Assert.Equal("Curso no encontrado", await (await client.GetAsync("api/CCTTiposTransXTipoCtas/GetTransactionByTypeAccount?Account=0&Tipo=id")).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Vouchers_are_created_and_read()
        {
            var client = await SignedIn();
            var cliente = NewId();
            var first = await Post(client, "api/CCTVouchers/Create", new { cctVoucher = new { idCliente = cliente, cuenta = "41-01-2031", fechaEmision = "2031-02-01", monto = 250, estado = "P" } });
            // The client-supplied id of 9999 is ignored; the server assigns its own id, which
            // differs from the first voucher's.
            var second = await Post(client, "api/CCTVouchers/Create", new { cctVoucher = new { id = 9999, idCliente = cliente, cuenta = "41-02-2031", fechaEmision = "2031-02-02", monto = 125.5, estado = "P" } });
            Assert.NotEqual(9999, second.GetProperty("id").GetInt32());
            Assert.NotEqual(first.GetProperty("id").GetInt32(), second.GetProperty("id").GetInt32());

            var detail = await Get(client, "api/CCTVouchers/Detail?Id=" + second.GetProperty("id").GetInt32());
            Assert.Equal("41-02-2031", detail.GetProperty("cuenta").GetString());
            // The amount 125.5 sent as a JSON number must come back exactly as the decimal 125.5.
            Assert.Equal(125.5m, detail.GetProperty("monto").GetDecimal());
            var missing = await client.GetAsync("api/CCTVouchers/Detail?Id=0");
            Assert.Equal("Recibo no encontrado", await missing.Content.ReadAsStringAsync());
        }
    }
}
