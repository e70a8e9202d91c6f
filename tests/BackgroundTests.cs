/*
 * Drives the program's TimedHostedService and IBackgroundTaskQueue through the shared ApiFactory.
 * RunDailyWork seeds an agreement that ended three days ago, restarts the hosted service, and
 * polls the SMTP inbox until that agreement's mail arrives. The tests take this mail as the sign
 * that the earlier daily steps have finished. Plan and Student write fee plans, enrolments and
 * accounts straight into the database. The assertions then read balances, movements and filed
 * receipt PDFs back through Factory.Db, the documents directory and the StandIns signing uploads.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Application.Interfaces;
using Domain;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Tests
{
    /// <summary>The daily work (fee plans, lost receipts, agreements to expire) and the queued work.</summary>
    public class BackgroundTests : ApiTest
    {
        public BackgroundTests(ApiFactory factory) : base(factory) { }

        private static readonly Random Rng = new();

        /// <summary>
        /// Runs the daily work once more, as the program started it, and waits for its last step:
        /// the mail about an agreement, ended three days ago, seeded here for the purpose.
        /// </summary>
        private async Task RunDailyWork()
        {
            // A random recipient lets this run's mail be picked out of the inbox that all tests
            // share.
            var email = Guid.NewGuid().ToString("N") + "@entidad.example";
            Factory.Db(db =>
            {
                db.CATConvenios.Add(new CATConvenios
                {
                    CodigoInstitucional = "CONV-" + email[..6], FechaInicio = DateTime.Now.AddYears(-1), FechaFinal = DateTime.Now.AddDays(-3), Fecha = DateTime.Now,
                    CATEdicionesId = DocumentTests.Edition(Factory, "Convenio").edicion,
                    CATSolicitudConvenios = new CATSolicitudConvenio { NombreResponsable = "Marta Ruiz", CorreoResponsable = email, CreatedAt = DateTime.Now }
                });
                return db.SaveChanges();
            });
            // There is exactly one registered TimedHostedService, or Single throws. Stopping and
            // starting it makes it run its daily pass again, now with this test's rows in place.
            var daily = Factory.Services.GetServices<IHostedService>().OfType<TimedHostedService>().Single();
            await daily.StopAsync(CancellationToken.None);
            await daily.StartAsync(CancellationToken.None);
            // Polls at most 100 times with 200 ms between checks, about 20 seconds. If the mail
            // never comes, the loop ends and the Single below fails.
            for (int i = 0; i < 100 && !(await Factory.Mails()).Any(m => m.GetProperty("to")[0].GetString() == email); i++)
                await Task.Delay(200);
            var mail = (await Factory.Mails()).Single(m => m.GetProperty("to")[0].GetString() == email);
            Assert.Equal("Convenio por finalizar", mail.GetProperty("subject").GetString());
            Assert.Contains("Marta Ruiz", mail.GetProperty("html").GetString());
        }

        /// <summary>A transaction type that adds to the balance, and a fee plan of 25 with it.</summary>
        private int Plan(int edicion, DateTime fecha) => Factory.Db(db =>
        {
            // A random code between 100000 and int.MaxValue keeps this type's key apart from the
            // small fixed codes other tests use. Operacion "1" makes the charge add to the
            // balance.
            var tipo = new CCTTiposDeTransaccion { CodigoTipoTransaccion = Rng.Next(100000, int.MaxValue), Descripcion = "CUOTA", Operacion = "1" };
            // ProcesoCargosAplicado "N" marks the plan as not yet charged. The tests expect the
            // daily pass to turn it to "S" only on the plan's collection date.
            var plan = new CCTPlanCuotas { CATEdicionesId = edicion, Monto = 25, CodigoTipoTransaccion = tipo.CodigoTipoTransaccion, FechaCobroProgramado = fecha, ProcesoCargosAplicado = "N", FechaRegistro = DateTime.Now };
            db.AddRange(tipo, plan);
            db.SaveChanges();
            return plan.Id;
        });

        /// <summary>An enrolled student with an account on the edition, at the given balance.</summary>
        private async Task<string> Student(int edicion, string cuenta, decimal saldo)
        {
            // SignUp provides a real AppUser id for the enrolment and the account to point at.
            var id = (await SignUp()).user.GetProperty("id").GetString();
            Factory.Db(db =>
            {
                db.CATInscripciones.Add(new CATInscripciones { AppUserId = id, CATEdicionesId = edicion, FechaCreacion = DateTime.Now, Estado = 1, Activo = true });
                db.CCTCuenta.Add(new CCTCuenta { IdCliente = id, Cuenta = cuenta, FechaApertura = DateTime.Now, SaldoInicial = saldo, SaldoActual = saldo, FechaUltimoMovimiento = DateTime.Now });
                return db.SaveChanges();
            });
            return id;
        }

        private decimal Saldo(string id, string cuenta) => Factory.Db(db => db.CCTCuenta.Single(x => x.IdCliente == id && x.Cuenta == cuenta).SaldoActual);

        [Fact]
        public async Task The_daily_work_applies_fee_plans_recovers_lost_receipts_and_mails_agreements_to_expire()
        {
            var (_, edicion, cuenta) = DocumentTests.Edition(Factory, "Gestión Pública");
            var plan = Plan(edicion, DateTime.Today);
            var ana = await Student(edicion, cuenta, 100);
            var luis = await Student(edicion, cuenta, 40);
            var dpi = DocumentTests.Person(Factory, ana, "ANA", "LÓPEZ");
            var recibo = DocumentTests.Receipt(Factory, ana, cuenta, 150);

            await RunDailyWork();

            // Worked example: the students start at 100 and 40, and the plan of 25 due today adds
            // 25 to each, giving 125 and 65. Exactly one movement of 25 is written per enrolled
            // student on this account.
            Assert.Equal(125, Saldo(ana, cuenta));
            Assert.Equal(65, Saldo(luis, cuenta));
            var movements = Factory.Db(db => db.CCTMovimiento.Where(x => x.Cuenta == cuenta).ToList());
            Assert.Equal(new[] { ana, luis }.OrderBy(x => x), movements.Select(x => x.IdCliente).OrderBy(x => x));
            Assert.All(movements, x => Assert.Equal(25, x.Valor));
            Assert.Equal("S", Factory.Db(db => db.CCTPlanCuotas.Find(plan).ProcesoCargosAplicado));

            // The seeded receipt had no file. The daily pass stores its URL as
            // dpi/account/receipt.pdf, and the bytes sit under the Recibos folder of
            // DocsSettings:Directory on that same relative path.
            Assert.Equal($"{dpi}/{cuenta}/{recibo}.pdf", Factory.Db(db => db.CCTRecibo.Find(recibo).UrlRecibo));
            var filed = File.ReadAllBytes(Path.Combine(Factory.DocsDirectory, "Recibos", dpi, cuenta, recibo + ".pdf"));
            using var document = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(filed), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            Assert.Equal(1, document.PageCount);
            // Finds the signing request whose url_out ends with the receipt's result path. It then
            // checks that the bytes uploaded for signing are the same PDF that was filed.
            var upload = (await DocumentTests.Uploads(Factory)).Single(u => u.GetProperty("fields").GetProperty("url_out").GetString().EndsWith($"result/{dpi}/{cuenta}/{recibo}"));
            using var client = new HttpClient();
            Assert.Equal(filed, await client.GetByteArrayAsync($"{Factory.StandInsUrl}/signbox/uploads/{upload.GetProperty("id").GetInt32()}/file"));
        }

        [Fact]
        public async Task A_plan_not_due_today_is_left_alone()
        {
            var (_, edicion, cuenta) = DocumentTests.Edition(Factory, "Auditoría");
            // Due tomorrow, so the pass must not charge it. The balance stays at 100, no movement
            // is written and the flag stays "N".
            var plan = Plan(edicion, DateTime.Today.AddDays(1));
            var ana = await Student(edicion, cuenta, 100);

            await RunDailyWork();

            Assert.Equal(100, Saldo(ana, cuenta));
            Assert.False(Factory.Db(db => db.CCTMovimiento.Any(x => x.Cuenta == cuenta)));
            Assert.Equal("N", Factory.Db(db => db.CCTPlanCuotas.Find(plan).ProcesoCargosAplicado));
        }

        [Fact]
        public async Task Queued_work_runs_on_the_queued_service_even_after_a_failing_item()
        {
            var queue = Factory.Services.GetRequiredService<IBackgroundTaskQueue>();
            var done = new TaskCompletionSource<string>();

            // The first item throws. The second must still run, which shows the queue's consumer
            // keeps going after a failing item.
            await queue.QueueBackgroundWorkItemAsync(_ => throw new InvalidOperationException("falla"));
            await queue.QueueBackgroundWorkItemAsync(_ =>
            {
                done.SetResult("hecho");
                return ValueTask.CompletedTask;
            });

            // WaitAsync bounds the wait to 10 seconds, so a stalled consumer fails the test
            // instead of hanging it.
            Assert.Equal("hecho", await done.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }
    }
}
