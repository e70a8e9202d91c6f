/*
 * Drives the role and permission endpoints with a signed-in client and checks the results through
 * the endpoints themselves, Identity's RoleManager or the database. CreateRole returns the id that
 * Roles/Create gives in its message property, and later calls pass that id as roleId, rolId or id.
 * Permissions are first added to a catalogue by name, then found by id in ListNewPerms and granted
 * to a role, where ListPerms, ListAllPerms and UpdatePermissions read or change the grants.
 */
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace Tests
{
    /// <summary>Roles, their assignment to users and the permissions granted to them.</summary>
    public class RoleTests : ApiTest
    {
        public RoleTests(ApiFactory factory) : base(factory) { }

        /// <summary>
        /// Returns the new role's id, not its name.
        /// </summary>
        private static async Task<string> CreateRole(System.Net.Http.HttpClient client, string name)
            => (await Post(client, "api/Roles/Create", new { rolName = name })).GetProperty("message").GetString();

        [Fact]
        public async Task Roles_are_created_listed_edited_and_deleted()
        {
            var client = await SignedIn();
            var coordinador = await CreateRole(client, "Coordinador");
            var auditor = await CreateRole(client, "Auditor");
            await Post(client, "api/Roles/Edit", new { idRole = auditor, nameRole = "Auditor interno" });
            // Editing an unknown role id is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/Roles/Edit", new { idRole = "nadie", nameRole = "Nadie" })).StatusCode);
            // A scoped RoleManager confirms the rename: the role is found by its new name and no
            // longer by the old one.
            using (var scope = Factory.Services.CreateScope())
            {
                // Identity finds roles by their normalized name.
                var roles = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
                Assert.Equal(coordinador, (await roles.FindByNameAsync("Coordinador")).Id);
                Assert.Equal(auditor, (await roles.FindByNameAsync("Auditor interno")).Id);
                Assert.Null(await roles.FindByNameAsync("Auditor"));
            }

            var names = (await Get(client, "api/Roles/List")).EnumerateArray().Select(x => x.GetProperty("name").GetString()).ToList();
            Assert.Contains("Coordinador", names);
            Assert.Contains("Auditor interno", names);

            // Delete takes the id; the name then leaves the list.
            await Post(client, "api/Roles/Delete", new { id = coordinador });
            names = (await Get(client, "api/Roles/List")).EnumerateArray().Select(x => x.GetProperty("name").GetString()).ToList();
            Assert.DoesNotContain("Coordinador", names);
        }

        [Fact]
        public async Task Creating_a_role_that_exists_answers_the_handlers_message()
        {
            var client = await SignedIn();
            await CreateRole(client, "Tesorero");
            // A second create with the same name answers 400, with the message in the same JSON
            // message property that carries the id on success.
            var response = await client.PostAsJsonAsync("api/Roles/Create", new { rolName = "Tesorero" });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("El rol que esta agregando ya existe", (await response.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>()).GetProperty("message").GetString());
        }

        [Fact]
        public async Task A_role_is_assigned_once_with_its_entity_and_unassigned()
        {
            var client = await SignedIn();
            var role = await CreateRole(client, "pinstitucional");
            var (_, user) = await SignUp();
            var userId = user.GetProperty("id").GetString();

            // The entidad given with the assignment is stored in EntityByRole for the user;
            // assigning the same role again, even without entidad, is refused.
            await Post(client, "api/Roles/ToAssing", new { roleId = role, userId, entidad = "12" });
            Assert.Equal("12", Factory.Db(db => db.EntityByRole.Single(x => x.UserId == userId).MELRATRAEntidad));
            var again = await client.PostAsJsonAsync("api/Roles/ToAssing", new { roleId = role, userId });
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);

            // The user held only this role, so after DeleteRolUser no user-role row is left.
            await Post(client, "api/Roles/DeleteRolUser", new { userId, roleId = role });
            Assert.False(Factory.Db(db => db.UserRoles.Any(x => x.UserId == userId)));
        }

        [Fact]
        public async Task The_permission_catalogue_is_maintained()
        {
            var client = await SignedIn();
            await Post(client, "api/RPTPermissions/NewPerm", new { permiso = "Reportes" });
            await Post(client, "api/RPTPermissions/NewPerm", new { permiso = "Convenios" });
            // A name differing only in case is refused as a duplicate.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/RPTPermissions/NewPerm", new { permiso = "reportes" })).StatusCode);

            var perms = await Get(client, "api/RPTPermissions/ListNewPerms");
            // The id is found by name, then Edit renames the permission.
            var id = perms.EnumerateArray().Single(x => x.GetProperty("permiso").GetString() == "Convenios").GetProperty("id").GetInt32();
            await Post(client, "api/RPTPermissions/Edit", new { id, permiso = "Convenios institucionales" });
            Assert.Contains((await Get(client, "api/RPTPermissions/ListNewPerms")).EnumerateArray(), x => x.GetProperty("permiso").GetString() == "Convenios institucionales");
        }

        [Fact]
        public async Task Permissions_granted_to_a_role_show_in_its_list_and_in_the_view_of_all()
        {
            var client = await SignedIn();
            var role = await CreateRole(client, "Secretaria");
            await Post(client, "api/RPTPermissions/NewPerm", new { permiso = "Inscripciones" });
            await Post(client, "api/RPTPermissions/NewPerm", new { permiso = "Pagos" });
            var ids = (await Get(client, "api/RPTPermissions/ListNewPerms")).EnumerateArray()
                .Where(x => x.GetProperty("permiso").GetString() is "Inscripciones" or "Pagos").Select(x => x.GetProperty("id").GetInt32()).ToList();

            // Both ids are granted in one call; ListPerms returns them under name.
            await Post(client, "api/RPTPermissions/Create", new { rolId = role, permisos = ids });
            var granted = await Post(client, "api/RPTPermissions/ListPerms", new { roleId = role });
            Assert.Equal(new[] { "Inscripciones", "Pagos" }, granted.EnumerateArray().Select(x => x.GetProperty("name").GetString()).OrderBy(x => x));

            // UpdatePermissions takes grants with id, rolId and is_active; afterwards ListAllPerms
            // has a single active entry for this role.
            await Post(client, "api/RPTPermissions/UpdatePermissions", new { permissions = new { permisos = new[] { new { id = ids[1], rolId = role, is_active = true } } } });
            var all = await Post(client, "api/RPTPermissions/ListAllPerms", new { });
            var mine = all.EnumerateArray().Where(x => x.GetProperty("rolId").GetString() == role).ToList();
            Assert.Single(mine);
            Assert.True(mine[0].GetProperty("is_active").GetBoolean());
        }
    }
}
