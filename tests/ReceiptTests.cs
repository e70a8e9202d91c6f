/*
 * Seeds students and their course accounts straight into the database, then drives the
 * card-payment and receipt endpoints as that student. Seed.Person and Seed.Course write the person
 * and a course with editions, enrolments and accounts; Student joins them to SignUp and returns
 * the account codes that payment bodies refer to. Balance and Receipt read or insert rows
 * directly, so a test can check the current balance after a payment or work on receipts without
 * paying. The static Generador.ApproveCharges flag is off in the tests that expect a declined
 * charge and is set only inside the approval test, which restores it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Domain;
using GeneradorCybersource;

namespace Tests
{
    /// <summary>Students, courses, editions and accounts that no endpoint of these jobs creates.</summary>
    internal static class Seed
    {
        /// <summary>
        /// The names written here are what the QR detail returns as the student.
        /// </summary>
        public static void Person(ApiFactory factory, string userId, string nombres, string apellidos, string dpi) => factory.Db(db =>
        {
            db.SGPersona.Add(new SGPersona { AppUserId = userId, Nombres = nombres, Apellidos = apellidos, DPI = dpi });
            return db.SaveChanges();
        });

        // A new course with one edition per balance; the student is enrolled in each and owes that balance on its account.
        public static (int Course, string Code, int[] Editions, string[] Accounts) Course(ApiFactory factory, string userId, string nombre, params decimal[] balances) => factory.Db(db =>
        {
            // A random six-character suffix gives each call a distinct course code.
            var curso = new CATCursos { CodigoCurso = "12-" + Guid.NewGuid().ToString("N")[..6], Nombre = nombre, is_active = true };
            // Edition i is numbered i + 1 and its account code is the course code plus year 2025 +
            // i; with balances (1000, 800) the editions are 1 and 2 with accounts ending -2025 and
            // -2026.
            var ediciones = balances.Select((_, i) => new CATEdiciones { CATCursos = curso, NumeroEdicion = i + 1, CodigoCuenta = $"{curso.CodigoCurso}-{2025 + i}", Year = 2025 + i }).ToList();
            db.CATEdiciones.AddRange(ediciones);
            db.CATInscripciones.AddRange(ediciones.Select(e => new CATInscripciones { AppUserId = userId, CATEdiciones = e, FechaCreacion = DateTime.Now, Activo = true }));
            // One account per edition, opened with its balance as both initial and current
            // balance, so a payment's effect shows in SaldoActual.
            db.CCTCuenta.AddRange(ediciones.Select((e, i) => new CCTCuenta
            {
                IdCliente = userId, Cuenta = e.CodigoCuenta, CodigoTipoCuenta = 12, FechaApertura = DateTime.Now,
                SaldoInicial = balances[i], SaldoActual = balances[i], FechaUltimoMovimiento = DateTime.Now, Descripcion = nombre
            }));
            // Saving before the return fills in the generated ids of the course and editions.
            db.SaveChanges();
            return (curso.Id, curso.CodigoCurso, ediciones.Select(e => e.Id).ToArray(), ediciones.Select(e => e.CodigoCuenta).ToArray());
        });
    }

    /// <summary>Card payments and the receipts they leave.</summary>
    public class ReceiptTests : ApiTest
    {
        public ReceiptTests(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// Signs up a fresh user, seeds the person and one course with an edition per balance, and
        /// returns the client, user id and account codes in edition order.
        /// </summary>
        private async Task<(HttpClient client, string id, string[] accounts)> Student(params decimal[] balances)
        {
            var (client, user) = await SignUp();
            var id = user.GetProperty("id").GetString();
            Seed.Person(Factory, id, "Ana", "López", "2222222220101");
            return (client, id, Seed.Course(Factory, id, "Gestión Pública", balances).Accounts);
        }

        /// <summary>
        /// The receipt is wrapped under dtoCCTRecibos; only the CCV varies between tests, and the
        /// card's expiry year is three years ahead of the current one.
        /// </summary>
        private static object Payment(string idCliente, string cuenta, decimal monto, string ccv = "123") => new
        {
            dtoCCTRecibos = new
            {
                idCliente, cuenta, monto, estado = "PAGADO", numeroTargeta = "4111 1111 1111 1111", ccv, mesCC = 12,
                añoCC = DateTime.Now.Year + 3, nombreTarjeta = "Ana", apellidoTarjeta = "López", deviceFingerPrintID = "fp-1"
            }
        };

        /// <summary>
        /// Single throws unless exactly one account matches the user and code.
        /// </summary>
        private decimal Balance(string id, string cuenta) => Factory.Db(db => db.CCTCuenta.Single(x => x.IdCliente == id && x.Cuenta == cuenta).SaldoActual);

        /// <summary>
        /// Inserts a paid receipt directly and returns its generated id; url may be null, and the
        /// user's receipt list leaves such receipts out.
        /// </summary>
        private int Receipt(string id, string cuenta, DateTime fecha, decimal monto, string url) => Factory.Db(db =>
        {
            var recibo = new CCTRecibo { IdCliente = id, Cuenta = cuenta, FechaEmision = fecha, Monto = monto, Estado = "PAGADO", UrlRecibo = url };
            db.CCTRecibo.Add(recibo);
            db.SaveChanges();
            return recibo.Id_Recibo;
        });

        [Fact]
        public async Task A_card_payment_is_declined_by_the_gateway_and_leaves_the_account_as_it_was()
        {
            var (client, id, accounts) = await Student(1000);
            // ApproveCharges is off here, so the charge fails; the balance stays at 1000 and no
            // receipt row exists for the user.
            var response = await client.PostAsJsonAsync("api/CCTRecibos/Create", Payment(id, accounts[0], 250));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("Ocurrio un error al hacer el cargo en su tarjeta", await response.Content.ReadAsStringAsync());
            Assert.Equal(1000, Balance(id, accounts[0]));
            Assert.False(Factory.Db(db => db.CCTRecibo.Any(x => x.IdCliente == id)));
        }

        [Fact]
        public async Task An_approved_card_payment_creates_a_receipt_with_its_QR_code_and_a_paid_movement()
        {
            var (client, id, accounts) = await Student(1000);
            // The flag is static, so it is reset in finally and a failing assert cannot leave
            // later tests with approved charges.
            Generador.ApproveCharges = true;
            try
            {
                var first = await Post(client, "api/CCTRecibos/Create", Payment(id, accounts[0], 250));
                var second = await Post(client, "api/CCTRecibos/Create", Payment(id, accounts[0], 100.50m));

                // codigoQR is base64 text; the decoded bytes must begin with the PNG signature.
                var png = Convert.FromBase64String(first.GetProperty("codigoQR").GetString());
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
                Assert.Equal(100.50m, second.GetProperty("monto").GetDecimal());
                // Each approved payment lowers the balance: 1000 - 250 - 100.50 = 649.50.
                Assert.Equal(649.50m, Balance(id, accounts[0]));

                // Ordered by value, movements[1] is the 250 payment made first, so its accounting
                // document number must be the first receipt's id.
                var movements = Factory.Db(db => db.CCTMovimiento.Where(x => x.IdCliente == id).OrderBy(x => x.Valor).ToList());
                Assert.Equal(new[] { 100.50m, 250m }, movements.Select(x => x.Valor));
                Assert.All(movements, x => Assert.True(x.Pagado && x.CodigoTipoTransaccion == 2 && x.NumeroTransaccion != null));
                Assert.Equal(first.GetProperty("id_Recibo").GetInt32(), movements[1].NumeroDeDocumentoContable);
            }
            finally
            {
                Generador.ApproveCharges = false;
            }
        }

        [Fact]
        public async Task A_CCV_of_two_digits_is_refused()
        {
            var (client, id, accounts) = await Student(1000);
            // Only the CCV differs from a valid payment; the answer is a plain-text message.
            var response = await client.PostAsJsonAsync("api/CCTRecibos/Create", Payment(id, accounts[0], 250, ccv: "12"));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("CCV inválido", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task An_amount_above_the_balance_is_refused()
        {
            var (client, id, accounts) = await Student(300);
            // 300.01 exceeds the 300 balance by one cent, and the balance stays unchanged.
            var response = await client.PostAsJsonAsync("api/CCTRecibos/Create", Payment(id, accounts[0], 300.01m));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("supera el saldo actual", await response.Content.ReadAsStringAsync());
            Assert.Equal(300, Balance(id, accounts[0]));
        }

        [Fact]
        public async Task Receipts_are_listed_shown_edited_and_deleted()
        {
            var (client, id, accounts) = await Student(1000);
            // Receipts are inserted directly, so listing, editing and deleting need no payment.
            var kept = Receipt(id, accounts[0], new DateTime(2026, 3, 5), 100, "/r/1.pdf");
            var dropped = Receipt(id, accounts[0], new DateTime(2026, 3, 6), 200, "/r/2.pdf");

            var list = await Get(client, "api/CCTRecibos/List");
            // The list may hold other users' receipts, so only this user's are counted.
            Assert.Equal(2, list.EnumerateArray().Count(x => x.GetProperty("idCliente").GetString() == id));
            // Edit takes the whole receipt under cctRecibo; state and amount become ANULADO and
            // 150, which Details then shows.
            await Post(client, "api/CCTRecibos/Edit", new { cctRecibo = new { id_Recibo = kept, idCliente = id, cuenta = accounts[0], fechaEmision = "2026-03-05", monto = 150, estado = "ANULADO" } });
            var details = await Get(client, $"api/CCTRecibos/Details?Id_Recibo={kept}");
            Assert.Equal(("ANULADO", 150m), (details.GetProperty("estado").GetString(), details.GetProperty("monto").GetDecimal()));

            // After deletion both Details and a second Delete answer 404.
            await Post(client, "api/CCTRecibos/Delete", new { id_Recibo = dropped });
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/CCTRecibos/Details?Id_Recibo={dropped}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/CCTRecibos/Delete", new { id_Recibo = dropped })).StatusCode);
        }

        [Fact]
        public async Task The_QR_detail_of_a_receipt_names_the_course_edition_and_student()
        {
            // Two editions; the receipt on the second account must name edition 2, with the issue
            // date as month, day and year separated by slashes.
            var (client, id, accounts) = await Student(1000, 800);
            var first = Receipt(id, accounts[0], new DateTime(2026, 3, 5), 100, null);
            var second = Receipt(id, accounts[1], new DateTime(2026, 4, 6), 200, null);

            var detail = await Get(client, $"api/CCTRecibos/DetailsQR?id={second}");
            Assert.Equal(("Gestión Pública", "2", "Ana López", "04/06/2026", 200m), (detail.GetProperty("nombreCurso").GetString(),
                detail.GetProperty("numeroEdicion").GetString(), detail.GetProperty("alumno").GetString(), detail.GetProperty("emisionRecibo").GetString(), detail.GetProperty("monto").GetDecimal()));
            Assert.Equal("1", (await Get(client, $"api/CCTRecibos/DetailsQR?id={first}")).GetProperty("numeroEdicion").GetString());

            // An id 1000 past the last receipt counts as unknown; only the body text is checked.
            var unknown = await client.GetAsync($"api/CCTRecibos/DetailsQR?id={second + 1000}");
            Assert.Equal("Recibo no encontrado", await unknown.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task The_signed_in_user_sees_only_own_receipts_that_have_a_url()
        {
            // Two students; the first sees only its own two receipts with a url, each named after
            // the course, and here the date comes as day/month/year, unlike DetailsQR.
            var (client, id, accounts) = await Student(1000, 800);
            var (_, other, otherAccounts) = await Student(500);
            Receipt(id, accounts[0], new DateTime(2026, 3, 5), 100, "/r/a.pdf");
            Receipt(id, accounts[1], new DateTime(2026, 4, 6), 200, "/r/b.pdf");
            Receipt(id, accounts[1], new DateTime(2026, 4, 7), 50, null);
            Receipt(other, otherAccounts[0], new DateTime(2026, 4, 8), 75, "/r/c.pdf");

            var mine = (await Get(client, "api/CCTRecibos/ListReceiptsXUsers")).EnumerateArray().ToList();
            Assert.Equal(new[] { "/r/a.pdf", "/r/b.pdf" }, mine.Select(x => x.GetProperty("urlRecibo").GetString()).OrderBy(x => x));
            Assert.All(mine, x => Assert.Equal("Gestión Pública", x.GetProperty("nombreServicio").GetString()));
            Assert.Contains(mine, x => x.GetProperty("fechaEmision").GetString() == "06/04/2026");
        }
    }
}
