/*
 * Hosts the program in memory for the integration tests. It points the program at a PostgreSQL
 * database with a random name, a free SMTP port, and a StandIns web server that the constructor
 * starts, and it removes all three on dispose. The constructor must run before ConfigureWebHost,
 * because the settings injected there read the connection string, port and StandIns URL that the
 * constructor fills in. ApiCollection makes xUnit share one ApiFactory with every class in the
 * "api" collection, so all ApiTest subclasses see one database and one SMTP inbox. ApiTest adds
 * helpers that register a user, attach its bearer token and parse responses.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Persistence;

namespace Tests
{
    /// <summary>
    /// The program against a database of its own on the PostgreSQL server that
    /// ConnectionStrings__DefaultConnection names; the database is dropped at the end.
    /// </summary>
    public class ApiFactory : WebApplicationFactory<Program>
    {
        private readonly string _connectionString;
        private readonly WebApplication _standIns;

        /// <summary>The address of the stand-ins for the outside servers (stubs/Services).</summary>
        public string StandInsUrl { get; }

        /// <summary>
        /// Chosen once per factory. It is given both to the StandIns server as its SMTP port and to
        /// the program as MailSettings:Port, so mail the program sends reaches the inbox that Mails
        /// reads.
        /// </summary>
        private readonly int _smtpPort = FreePort();

        /// <summary>Where the documents are filed (DocsSettings:Directory); removed at the end.</summary>
        public string DocsDirectory { get; } = Path.Combine(Path.GetTempPath(), "docs_" + Guid.NewGuid().ToString("N"));

        public ApiFactory()
        {
            var server = Environment.GetEnvironmentVariable("ConnectionStrings__DefaultConnection")
                ?? "Host=127.0.0.1;Port=5432;Username=postgres";
            // Keeps the host, credentials and other options from the environment variable, or from
            // the local default when the variable is unset, but replaces the database name with a
            // random one. DisposeAsync later drops exactly this database.
            _connectionString = new NpgsqlConnectionStringBuilder(server) { Database = "tests_" + Guid.NewGuid().ToString("N") }.ConnectionString;
            // Port 0 lets the operating system choose the HTTP port. The real address is only
            // known once the server has started, which is why Urls is read after StartAsync.
            _standIns = StandIns.StandInServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--Smtp:Port", _smtpPort.ToString() });
            // Blocks on the start, because a constructor cannot await.
            _standIns.StartAsync().GetAwaiter().GetResult();
            StandInsUrl = _standIns.Urls.First();
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("ConnectionStrings:DefaultConnection", _connectionString);
            builder.UseSetting("MailSettings:Host", "127.0.0.1");
            builder.UseSetting("MailSettings:Port", _smtpPort.ToString());
            builder.UseSetting("AppSettings:SiteUrl", StandInsUrl);
            builder.UseSetting("AppSettings:TokenMoodle", "stand-in-token");
            builder.UseSetting("Signbox:URLAPI", StandInsUrl + "/signbox/sign");
            builder.UseSetting("DocsSettings:Directory", DocsDirectory);
            builder.UseSetting("AppSettings:GradesUrl", StandInsUrl + "/cursos/local/api/operations.php");
            builder.UseSetting("AppSettings:GradesToken", "stand-in-token");
        }

        /// <summary>
        /// Binding a listener to port 0 makes the operating system assign an unused port. The
        /// number is read and the listener is stopped, which releases the port for the StandIns
        /// SMTP listener to bind.
        /// </summary>
        private static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The messages that the SMTP stand-in has received.</summary>
        public async Task<JsonElement[]> Mails()
        {
            using var client = new HttpClient();
            return (await client.GetFromJsonAsync<JsonElement[]>(StandInsUrl + "/smtp/messages"));
        }

        /// <summary>
        /// Creates a DI scope for each call and disposes it, together with its DataContext, when
        /// read returns. A query must therefore be materialized inside read (Single, Count, ToList,
        /// Find) before its result leaves the scope.
        /// </summary>
        public T Db<T>(Func<DataContext, T> read)
        {
            using var scope = Services.CreateScope();
            return read(scope.ServiceProvider.GetRequiredService<DataContext>());
        }

        /// <summary>
        /// The database is dropped first, while Services can still create a scope; after
        /// base.DisposeAsync shuts the host down, no DataContext could be resolved. Then the
        /// StandIns server stops, and the documents directory is deleted only if the program
        /// created it.
        /// </summary>
        public override async ValueTask DisposeAsync()
        {
            using (var scope = Services.CreateScope())
            {
                await scope.ServiceProvider.GetRequiredService<DataContext>().Database.EnsureDeletedAsync();
            }
            await base.DisposeAsync();
            await _standIns.DisposeAsync();
            if (Directory.Exists(DocsDirectory)) Directory.Delete(DocsDirectory, true);
        }
    }

    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFactory> { }

    [Collection("api")]
    public abstract class ApiTest
    {
        protected readonly ApiFactory Factory;

        protected ApiTest(ApiFactory factory)
        {
            Factory = factory;
        }

        /// <summary>A client signed in as a newly registered user.</summary>
        protected async Task<(HttpClient client, JsonElement user)> SignUp(string email = null, string password = "Pa$$w0rd1")
        {
            // A random address by default, so each call registers a separate user and callers
            // never clash on email or user name.
            email ??= Guid.NewGuid().ToString("N") + "@example.org";
            var client = Factory.CreateClient();
            var response = await client.PostAsJsonAsync("api/account/register", new { displayName = "Test", email, password, userName = email });
            var user = await Json(response);
            // Every later request from this client carries the token returned by register, so the
            // client acts as the new user.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", user.GetProperty("token").GetString());
            return (client, user);
        }

        protected async Task<HttpClient> SignedIn() => (await SignUp()).client;

        protected static async Task<JsonElement> Json(HttpResponseMessage response)
        {
            var text = await response.Content.ReadAsStringAsync();
            // Fails the test on any non-success status and puts the status code and body in the
            // message.
            Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {text}");
            // Clone copies the root element out of the JsonDocument, so the returned value does
            // not depend on that document.
            return JsonDocument.Parse(text).RootElement.Clone();
        }

        protected static async Task<JsonElement> Post(HttpClient client, string url, object body)
            => await Json(await client.PostAsJsonAsync(url, body));

        protected static async Task<JsonElement> Get(HttpClient client, string url)
            => await Json(await client.GetAsync(url));
    }
}
