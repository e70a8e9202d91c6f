/*
 * Exercises the two spreadsheet imports, api/Bank/Load and
 * api/ImportData/CreateAccountAndMovement, with workbooks built by Spreadsheet.Xlsx from a header
 * row and data rows. Each test prepares people and accounts through the CurrentAccountTest helpers
 * and uploads the sheet as the multipart field File. It then reads the per-row information
 * messages and checks balances and stored movements to see which rows were applied. Where it
 * matters the same file is uploaded twice, to show that rows already applied are not posted again.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Domain;

namespace Tests
{
    /// <summary>The bank's payment spreadsheet and the migration of accounts and movements from a spreadsheet.</summary>
    public class BankImportTests : CurrentAccountTest
    {
        public BankImportTests(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// Column order matters: Row fills cells by position, so index 7 is MONTO, 9 is
        /// REC.ELECTRONICO and 10 is EFECTIVO, the cells the test overwrites.
        /// </summary>
        private static readonly object[] BankHeader = { "DESCRIPCION", "AGENCIA", "FECHA", "BOLETA", "CODIGO", "NIT", "DPI", "MONTO", "NOMBRE Y APELLIDO", "REC.ELECTRONICO", "EFECTIVO", "CH.PROPIOS", "CH.LOCALES", "TOTAL" };
        private static readonly object[] MigrationHeader = { "USERNAME", "CUENTA", "CODIGOTIPOCUENTA", "CODIGOTIPOTRANSACCION", "NUMEROTRANSACCION", "FECHA", "VALOR", "ESTATUSMOVIMIENTO", "63A" };

        private static Task<HttpResponseMessage> Upload(HttpClient client, string url, string fileName, byte[] content)
            => client.PostAsync(url, new MultipartFormDataContent { { new ByteArrayContent(content), "File", fileName } });

        /// <summary>
        /// The import replies with an array of objects, and only each one's information text is
        /// kept for the assertions.
        /// </summary>
        private static async Task<string[]> Messages(HttpResponseMessage response)
            => (await Json(response)).EnumerateArray().Select(x => x.GetProperty("information").GetString()).ToArray();

        [Fact]
        public async Task A_bank_spreadsheet_posts_each_new_payment_once_and_reports_the_rows_it_cannot_take()
        {
            var client = await SignedIn();
            await CommonTypes(client);
            var cliente = NewId();
            var cuenta = "44-" + cliente;
            Person(cliente, "8172635430803", "8172635-K", "Marta", "Cux");
            await Account(client, cliente, cuenta, 41, 500);
            // A second account of hers whose code the bank mapping does not know.
            await Account(client, cliente, "46-" + cliente, 41, 500);
            // Maps the first account's code with its hyphens removed to transaction type 10. The
            // second account gets no mapping, so a payment to it cannot be posted.
            Factory.Db(db => { db.CATTRansxCurso.Add(new CATTRansxCurso { CodigoBancario = cuenta.Replace("-", ""), CCTTiposDeTransaccionId = 10 }); return db.SaveChanges(); });
            // Sheet rows are numbered from 2, after the header. Here they hold a dashed receipt, a
            // plain payment, an impossible date, a text amount, a payment to the unmapped account
            // and a non-numeric receipt number.
            object[] Row(string fecha, string boleta, string nit, string dpi, decimal monto, string codigo = null) => new object[] { "Pago curso", "Agencia 01", fecha, boleta, codigo ?? cuenta, nit, dpi, monto, "Marta Cux", 5001, monto, 0, 0, monto };
            var badAmount = Row("17/03/2031", "80" + cliente, "8172635-K", "8172635430803", 25);
            badAmount[7] = "veinticinco";
            var badReceipt = Row("19/03/2031", "82" + cliente, "8172635-K", "8172635430803", 10);
            badReceipt[9] = "R-9";
            var sheet = Spreadsheet.Xlsx(BankHeader,
                Row("15/03/2031", "77-" + cliente, "8172635-K", "8172635430803", 100),
                Row("16/03/2031", "78" + cliente, "8172635-K", "8172635430803", 60),
                Row("32/03/2031", "79" + cliente, "9182736-1", "9182736410803", 80),
                badAmount, Row("18/03/2031", "81" + cliente, "8172635-K", "8172635430803", 30, "46-" + cliente), badReceipt);

            var messages = await Messages(await Upload(client, "api/Bank/Load", "pagos.xlsx", sheet));
            Assert.Equal("Se operaron 2 movimientos", messages.Last());
            Assert.Contains("Ocurrio un error con fecha 32/03/2031 en la fila el formato debe de ser dd/MM/yyyy 4", messages);
            Assert.Contains(messages, x => x.StartsWith("No se encontro informacion asociada a la persona"));
            Assert.Contains("Ocurrio un error al operar el movimiento de la fila 7", messages);
            // Worked example: the account opened at 500 and the two posted payments of 100 and 60
            // take it down to 340. The unmapped account keeps its 500.
            Assert.Equal(340, await Saldo(client, cliente, cuenta));
            Assert.Equal(500, await Saldo(client, cliente, "46-" + cliente));
            // All five rows whose CODIGO is this account are recorded in RIBTInap, although only
            // two of them changed the balance.
            Assert.Equal(5, Factory.Db(db => db.RIBTInap.Count(x => x.CodigoCapacitacion == cuenta)));

            // The same file again: the payments are already there, dashed receipt numbers included.
            messages = await Messages(await Upload(client, "api/Bank/Load", "pagos.xlsx", sheet));
            // The second upload posts nothing and reports the dashed receipt of row 2 as already
            // loaded, so the balance stays at 340.
            Assert.Equal("Se operaron 0 movimientos", messages.Last());
            Assert.Contains(messages, x => x.StartsWith("Ya se encuentra un movimiento cargado para la persona Marta Cux en la fila 2"));
            Assert.Equal(340, await Saldo(client, cliente, cuenta));

            // A cash cell that is not a number fails the import, and its file is removed.
            var cash = Row("20/03/2031", "83" + cliente, "8172635-K", "8172635430803", 5);
            cash[10] = "cinco";
            // A non-numeric EFECTIVO cell makes the whole request fail with 400, unlike the
            // per-row errors above, which are only reported.
            Assert.Equal(HttpStatusCode.BadRequest, (await Upload(client, "api/Bank/Load", "pagos.xlsx", Spreadsheet.Xlsx(BankHeader, cash))).StatusCode);
            // The upload is written under the application base directory while it is processed,
            // and this checks the copy is gone after the failure.
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(System.AppContext.BaseDirectory, "pagos.xlsx")));
        }

        [Theory]
        [InlineData("api/Bank/Load")]
        [InlineData("api/ImportData/CreateAccountAndMovement")]
        public async Task A_file_that_is_not_the_expected_spreadsheet_is_refused(string url)
        {
            var client = await SignedIn();
            // Both endpoints apply the same three checks in turn: the file extension, the number
            // of header columns and the header names.
            var header = url.Contains("Bank") ? BankHeader : MigrationHeader;
            async Task<string> Refusal(string name, byte[] content)
            {
                var response = await Upload(client, url, name, content);
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                return await response.Content.ReadAsStringAsync();
            }
            Assert.Equal("Formato de archivo incorrecto (Debe de ser un formato excel)", await Refusal("pagos.csv", Spreadsheet.Xlsx(header)));
            // Dropping the first column changes the column count, which is refused before the
            // names are compared.
            Assert.Equal("Estructura del archivo incorrecta", await Refusal("pagos.xlsx", Spreadsheet.Xlsx(header.Skip(1).ToArray())));
            // Appending OTRA restores the count but not the names, so the header check refuses it.
            Assert.Equal("Estructura del encabezado incorrecta", await Refusal("pagos.xlsx", Spreadsheet.Xlsx(header.Skip(1).Append("OTRA").ToArray())));
        }

        [Fact]
        public async Task Accounts_and_movements_are_migrated_from_a_spreadsheet()
        {
            var (client, user) = await SignUp();
            await CommonTypes(client);
            // The migration sheet names owners by UserName, so it is read from the database for
            // the registered id.
            var userName = Factory.Db(db => db.Users.Single(x => x.Id == user.GetProperty("id").GetString()).UserName);
            var cuenta = "45-" + NewId();
            // The movement number carries the account code, so numbers stay unique across tests in
            // the shared database.
            object[] Row(string owner, int tipo, string numero, string fecha, decimal valor) => new object[] { owner, cuenta, 41, tipo, numero + cuenta, fecha, valor, "AC", 3001 };
            var sheet = Spreadsheet.Xlsx(MigrationHeader,
                Row(userName, 1, "M1-", "2031-01-15", 500),
                Row(userName, 10, "M2-", "2031-02-15", 200),
                Row("nadie-" + cuenta, 10, "M3-", "2031-02-16", 50));

            var messages = await Messages(await Upload(client, "api/ImportData/CreateAccountAndMovement", "cuentas.xlsx", sheet));
            // Worked example: the first row opens the account at 500 and the type-10 row takes 200
            // off, leaving 300. The unknown owner is reported with sheet row 4, counting the
            // header as row 1.
            Assert.Equal(new[] { $"Usuario no encontrado nadie-{cuenta} en la fila 4", "Se cargaron 1 cuentas y se operacion 1 movimientos" }, messages);
            var id = user.GetProperty("id").GetString();
            Assert.Equal(300, await Saldo(client, id, cuenta));
            // The same file again applies no movement twice.
            await Upload(client, "api/ImportData/CreateAccountAndMovement", "cuentas.xlsx", sheet);
            // A second import of the same file applies no movement again, so the balance stays at
            // 300.
            Assert.Equal(300, await Saldo(client, id, cuenta));
            var statement = await Get(client, $"api/CCTMovimientos/DetailCCTMovimiento?IdCliente={id}&Cuenta={cuenta}");
            // The statement lists the opening row and the movement, in date order, with dates
            // rewritten as dd/MM/yyyy.
            Assert.Equal(new[] { "15/01/2031", "15/02/2031" }, statement.EnumerateArray().Select(x => x.GetProperty("fecha").GetString()));
        }
    }
}
