/*
 * Checks the account flow over HTTP. A signed-up user is refused without a token and with a wrong
 * password. After a real login, the bearer token from the reply identifies the same user id and
 * e-mail on api/account.
 */
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Tests
{
    public class AccountTests : ApiTest
    {
        public AccountTests(ApiFactory factory) : base(factory) { }

        [Fact]
        public async Task A_user_registers_signs_in_and_reads_who_is_signed_in()
        {
            var (_, user) = await SignUp("maria@example.org", "Secreta#123");
            var client = Factory.CreateClient();
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/account")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("api/account/login", new { email = "maria@example.org", password = "wrong" })).StatusCode);

            var login = await Post(client, "api/account/login", new { email = "maria@example.org", password = "Secreta#123" });
            // Every later request from this client carries the token from the login reply. Without
            // it, api/account would answer 401 as it did before login.
            client.DefaultRequestHeaders.Authorization = new("Bearer", login.GetProperty("token").GetString());
            var current = await Get(client, "api/account");
            Assert.Equal(user.GetProperty("id").GetString(), current.GetProperty("id").GetString());
            Assert.Equal("maria@example.org", current.GetProperty("userName").GetString());
        }
    }
}
