/*
 * Exercises the photo, profile and notification endpoints through clients from the shared ApiTest
 * base: SignedIn and SignUp give signed-in clients, Post and Get send a request and return the
 * answer as a JsonElement, and Factory.Db reads or seeds the database directly. AddFoto uploads a
 * short text as a multipart file, so a test can compare the bytes served at the photo's URL with
 * what it sent. Those URLs are fetched with a separate client from Factory.CreateClient. The
 * notification test joins the role and permission endpoints to the count, because unseen
 * notifications are only counted once the user's role holds the right permission.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Domain;

namespace Tests
{
    /// <summary>The signed-in user's photos, public profiles and the count of unseen notifications.</summary>
    public class PhotoTests : ApiTest
    {
        public PhotoTests(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// Sends the text as UTF-8 bytes under the form field "File" with the given file name, and
        /// returns the parsed answer, whose id, url, isMain and appUserId the tests read.
        /// </summary>
        private static async Task<JsonElement> AddFoto(HttpClient client, string name, string content)
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(content)), "File", name } };
            return await Json(await client.PostAsync("api/Fotos/Add", form));
        }

        [Fact]
        public async Task Photos_are_added_served_made_main_and_deleted()
        {
            var client = await SignedIn();
            // The user's first photo becomes the main one and the second does not, as the asserts
            // check.
            var first = await AddFoto(client, "perfil.png", "first photo");
            var second = await AddFoto(client, "otra.jpg", "second photo");
            Assert.True(first.GetProperty("isMain").GetBoolean());
            Assert.False(second.GetProperty("isMain").GetBoolean());
            var firstUrl = first.GetProperty("url").GetString();
            // Each URL must serve back exactly the bytes that were uploaded.
            Assert.Equal("first photo", await Factory.CreateClient().GetStringAsync(firstUrl));
            Assert.Equal("second photo", await Factory.CreateClient().GetStringAsync(second.GetProperty("url").GetString()));

            // Main is moved to the second photo before the first is deleted, since deleting the
            // main photo is refused (next test); afterwards the old URL answers 404.
            await Post(client, "api/Fotos/SetMain", new { id = second.GetProperty("id").GetGuid() });
            await Post(client, "api/Fotos/Delete", new { id = first.GetProperty("id").GetGuid() });
            Assert.Equal(HttpStatusCode.NotFound, (await Factory.CreateClient().GetAsync(firstUrl)).StatusCode);
            // Only the database shows which rows remain; the owner id from the upload answer picks
            // this user's photos, and the single one left must be main.
            var fotos = Factory.Db(db => db.Fotos.Where(x => x.AppUserId == first.GetProperty("appUserId").GetString()).ToList());
            Assert.True(Assert.Single(fotos).IsMain);
        }

        [Fact]
        public async Task The_main_photo_cannot_be_deleted()
        {
            var client = await SignedIn();
            var main = await AddFoto(client, "perfil.png", "main photo");
            // Sent directly with PostAsJsonAsync so the 400 status and the plain-text message can
            // be checked; the photo must still be served afterwards.
            var response = await client.PostAsJsonAsync("api/Fotos/Delete", new { id = main.GetProperty("id").GetGuid() });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("No es posible borrar la foto principal", await response.Content.ReadAsStringAsync());
            Assert.Equal("main photo", await Factory.CreateClient().GetStringAsync(main.GetProperty("url").GetString()));
        }

        [Fact]
        public async Task A_profile_shows_the_main_photo()
        {
            // SignUp gives both the new user's client and the user JSON; the profile is then read
            // by a different signed-in client.
            var (client, user) = await SignUp();
            await AddFoto(client, "perfil.png", "main photo");
            var other = await AddFoto(client, "otra.png", "other photo");
            await Post(client, "api/Fotos/SetMain", new { id = other.GetProperty("id").GetGuid() });

            var userName = user.GetProperty("userName").GetString();
            var profile = await Get(await SignedIn(), "api/Profiles/ProfileDetails?userName=" + userName);
            Assert.Equal("Test", profile.GetProperty("displayName").GetString());
            // image follows the main photo after SetMain, fotos lists both uploads, and an unknown
            // user name answers 404.
            Assert.Equal(other.GetProperty("url").GetString(), profile.GetProperty("image").GetString());
            Assert.Equal(2, profile.GetProperty("fotos").GetArrayLength());
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/Profiles/ProfileDetails?userName=nadie")).StatusCode);
        }

        [Fact]
        public async Task Unseen_notifications_are_counted_once_a_role_has_the_permission()
        {
            var admin = await SignedIn();
            var (client, user) = await SignUp();
            var userId = user.GetProperty("id").GetString();
            Factory.Db(db =>
            {
                // Three notifications for the new user, one already seen, so the expected unseen
                // count is 2.
                db.UVNotificaciones.AddRange(
                    new UVNotificaciones { Notificar_a_AppUserid = userId, Mensaje = "a", Fecha = DateTime.Now },
                    new UVNotificaciones { Notificar_a_AppUserid = userId, Mensaje = "b", Fecha = DateTime.Now },
                    new UVNotificaciones { Notificar_a_AppUserid = userId, Mensaje = "c", Fecha = DateTime.Now, Visto = true });
                return db.SaveChanges();
            });
            // Roles/Create answers the new role's id in its message property.
            var role = (await Post(admin, "api/Roles/Create", new { rolName = "Avisos" })).GetProperty("message").GetString();
            await Post(admin, "api/Roles/ToAssing", new { roleId = role, userId });
            // With the role assigned but no permission on it, the count is still 0.
            Assert.Equal(0, (await Get(client, "api/Notifications/Count")).GetProperty("total").GetInt32());

            // The permission is created, its id found by name in the catalogue and granted to the
            // role; the same client then gets the count of 2 and sees the permission in its
            // account.
            await admin.PostAsJsonAsync("api/RPTPermissions/NewPerm", new { permiso = "Notificaciones" });
            var perm = (await Get(admin, "api/RPTPermissions/ListNewPerms")).EnumerateArray().Single(x => x.GetProperty("permiso").GetString() == "Notificaciones").GetProperty("id").GetInt32();
            await Post(admin, "api/RPTPermissions/Create", new { rolId = role, permisos = new[] { perm } });
            Assert.Equal(2, (await Get(client, "api/Notifications/Count")).GetProperty("total").GetInt32());
            Assert.Equal(new[] { "Notificaciones" }, (await Get(client, "api/account")).GetProperty("permissions").EnumerateArray().Select(x => x.GetString()));
        }
    }
}
