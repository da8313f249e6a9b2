/*
 * Drives the app's workspace, team, role, request-type, policy-condition and dashboard endpoints
 * over HTTP, with clients whose bearer tokens come from TestUsers. Most tests start from
 * OwnerAsync, which writes an organization straight into the database and makes it the user's
 * active one, then call the API and check both the replies and the stored rows. Db opens a fresh
 * DI scope for each call, so every check reads the rows the request committed, not entities
 * tracked by an earlier context. The deletion flows need a fixed order: a request that stores a
 * code on the user row, a read of that code through Db, then the confirming call. Unique Guid
 * e-mails keep the rows of one test apart from another's, since all of them run against one
 * AppFactory in the xUnit collection "app".
 */
using System.Net;
using System.Net.Http.Json;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace e_signature_dotnet.Tests;

// Workspaces, teams, roles, request types, policy conditions and the user dashboard, over HTTP.
[Collection("app")]
public class WorkspaceTests(AppFactory factory)
{
    // An account owner with an organization that is his active one.
    private async Task<(User User, HttpClient Client, int OrgId)> OwnerAsync()
    {
        // The default role "User" is used, so this user is an account owner and not a staff member
        // with a parent.
        var (user, client) = await TestUsers.CreateAsync(factory);
        // Two saves are needed: org.Id exists only after the first one, and only then can it be
        // set as ActiveOrganizationId. The user is loaded again with FindAsync because the
        // instance from TestUsers belongs to a scope that is already disposed.
        var orgId = await Db(async db =>
        {
            var org = new Organization { Name = "Acme", UserId = user.Id };
            db.Organizations.Add(org);
            await db.SaveChangesAsync();
            (await db.Users.FindAsync(user.Id))!.ActiveOrganizationId = org.Id;
            await db.SaveChangesAsync();
            return org.Id;
        });
        return (user, client, orgId);
    }

    /// <summary>
    /// Each call gets its own scope and DatabaseContext, disposed once the awaited work ends, so a
    /// read never sees stale tracked entities from an earlier call.
    /// </summary>
    private async Task<T> Db<T>(Func<DatabaseContext, Task<T>> work)
    {
        using var scope = factory.Services.CreateScope();
        return await work(scope.ServiceProvider.GetRequiredService<DatabaseContext>());
    }

    /// <summary>
    /// Parses the raw body into a JToken so each test can index into whatever shape a reply has; a
    /// body that is not JSON makes the parse throw.
    /// </summary>
    private static async Task<JToken> Json(HttpResponseMessage response) => JToken.Parse(await response.Content.ReadAsStringAsync());

    /// <summary>
    /// The status is asserted before data.id is read, so a failed create stops the test at a clear
    /// assertion instead of at a null cast.
    /// </summary>
    private static async Task<int> CreateWorkspaceAsync(HttpClient client, int orgId, string title)
    {
        var response = await client.PostAsJsonAsync("/api/workspaces", new { title, organizationId = orgId });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (int)(await Json(response))["data"]!["id"]!;
    }

    /// <summary>
    /// AsNoTracking together with the fresh context from Db returns the code as it is stored now,
    /// which the deletion endpoints compare against Confirmcode or ConfirmCode.
    /// </summary>
    private Task<string?> DeletionOtpAsync(int userId) => Db(async db => (await db.Users.AsNoTracking().FirstAsync(u => u.Id == userId)).workspaceDeletionOtp);

    /// <summary>
    /// Casting to int? makes the result null when no row is selected instead of 0, and
    /// SingleOrDefaultAsync throws if two rows are selected, so each call also checks that the user
    /// has at most one selected workspace.
    /// </summary>
    private Task<int?> SelectedWorkspaceAsync(int userId) => Db(db => db.UserWorkspaces.Where(uw => uw.UserId == userId && uw.IsSelected).Select(uw => (int?)uw.WorkspaceId).SingleOrDefaultAsync());

    [Fact]
    public async Task CreateWorkspaceWithAndWithoutVerifiedEmail()
    {
        var (user, client, orgId) = await OwnerAsync();
        var first = await CreateWorkspaceAsync(client, orgId, "Sales");
        // A second workspace with the same title in the same organization is refused with
        // Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("/api/workspaces", new { title = "Sales", organizationId = orgId })).StatusCode);

        // An e-mail needs its code, also when the body leaves the code out.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/workspaces", new { title = "Legal", organizationId = orgId, email = "legal@example.com" })).StatusCode);
        // This call stores WorkSpaceCreationCode on the user row, and the next line reads it back
        // from the database for the create calls.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/api/email-verification?Userid={user.Id}&Email=legal@example.com", null)).StatusCode);
        var code = await Db(async db => (await db.Users.AsNoTracking().FirstAsync(u => u.Id == user.Id)).WorkSpaceCreationCode);
        // Putting "x" in front of the real code gives a value that can never match it, so only the
        // code check can cause this BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/workspaces", new { title = "Legal", organizationId = orgId, email = "legal@example.com", otp = "x" + code })).StatusCode);
        // The code is confirmed through workspace-otp-verification before the create call that
        // carries it, and that create call then succeeds.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/workspace-otp-verification", new { otp = code })).StatusCode);
        var created = await client.PostAsJsonAsync("/api/workspaces", new { title = "Legal", organizationId = orgId, email = "legal@example.com", otp = code });
        Assert.Equal("legal@example.com", (string)(await Json(created))["data"]!["email"]!);

        // The first workspace became the selected one, and creating Legal later did not replace
        // it.
        Assert.Equal(first, await SelectedWorkspaceAsync(user.Id));
        var one = await Json(await client.GetAsync($"/api/workspaces/{first}"));
        // localCreatedDate comes back as formatted text, and the check only needs it to end with
        // the current year.
        Assert.EndsWith(DateTime.UtcNow.Year.ToString(), (string)one["localCreatedDate"]!);
    }

    [Fact]
    public async Task StaffCreatingAWorkspaceLeavesTheOwnerOneSelected()
    {
        var (owner, ownerClient, orgId) = await OwnerAsync();
        await CreateWorkspaceAsync(ownerClient, orgId, "Main");
        var (staff, staffClient) = await TestUsers.CreateAsync(factory, "User Staff");
        // The lambda returns the SaveChangesAsync count only because Db needs a result, and
        // ParentId ties the staff user to the owner.
        await Db(async db => { (await db.Users.FindAsync(staff.Id))!.ParentId = owner.Id; return await db.SaveChangesAsync(); });

        await CreateWorkspaceAsync(staffClient, orgId, "Staff room");
        // Exactly one of the owner's links stays selected after a staff member creates a workspace
        // in the owner's organization.
        Assert.Equal(1, await Db(db => db.UserWorkspaces.CountAsync(uw => uw.UserId == owner.Id && uw.IsSelected)));
    }

    [Fact]
    public async Task BrowseAndSwitchTheActiveWorkspace()
    {
        var (user, client, orgId) = await OwnerAsync();
        var sales = await CreateWorkspaceAsync(client, orgId, "Sales");
        var legal = await CreateWorkspaceAsync(client, orgId, "Legal");

        // The filter "LEG" matches "Legal" despite the different case, and only that workspace.
        var all = await Json(await client.PostAsJsonAsync("/api/get-all-organization-workspaces", new { orgId, filterBy = "name", name = "LEG" }));
        Assert.Equal(legal, (int)all["data"]!.Single()["id"]!);
        // The member filter "TEST" matches the owner's first name "Test", so both workspaces count
        // and totalCount is 2.
        var paged = await Json(await client.PostAsJsonAsync($"/api/get-organization-workspaces/{orgId}", new { pageNo = 0, pageSize = 10, member = "TEST" }));
        Assert.Equal(2, (int)paged["totalCount"]!);

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync($"/api/activate-workspace/{legal}", null)).StatusCode);
        Assert.Equal(legal, await SelectedWorkspaceAsync(user.Id));
        // An id that belongs to no workspace is answered with NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsync("/api/activate-workspace/999999", null)).StatusCode);

        var list = await Json(await client.GetAsync("/api/get-active-organization-workspaces-list"));
        // Legal, created second, is expected ahead of Sales.
        Assert.Equal(new[] { legal, sales }, list["data"]!.Select(x => (int)x["id"]!));

        // The workspace list holds the caller's own, and their members without secrets.
        var mine = await Json(await client.GetAsync("/api/workspaces"));
        Assert.Equal(new[] { legal, sales }, mine["data"]!.Select(x => (int)x["id"]!));
        // The members listed under a workspace come back without a password value.
        Assert.Null(mine["data"]![0]!["users"]![0]!["password"]);
    }

    [Fact]
    public async Task EditWorkspace()
    {
        var (_, client, orgId) = await OwnerAsync();
        var id = await CreateWorkspaceAsync(client, orgId, "Sales");
        // An edit that carries an e-mail is refused with BadRequest, while the same edit without
        // it succeeds and changes the title from "name".
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync("/api/workspaces", new { id, name = "Sales EU", email = "eu@example.com" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/workspaces", new { id, name = "Sales EU" })).StatusCode);
        Assert.Equal("Sales EU", (string)(await Json(await client.GetAsync($"/api/workspaces/{id}")))["title"]!);
    }

    [Fact]
    public async Task DeleteOneWorkspaceWithTheMailedCodeSoftThenHard()
    {
        var (user, client, orgId) = await OwnerAsync();
        var trash = await CreateWorkspaceAsync(client, orgId, "Trash");
        var keep = await CreateWorkspaceAsync(client, orgId, "Keep");
        var gone = await CreateWorkspaceAsync(client, orgId, "Gone");

        // Trash is made the selected workspace first, so deleting it must move the selection,
        // which the check after the soft delete confirms.
        await client.PutAsync($"/api/activate-workspace/{trash}", null);
        // This request stores workspaceDeletionOtp on the user row, and the next line reads it
        // back for the confirming call.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/workspaces?WorkspaceId={trash}")).StatusCode);
        var code = await DeletionOtpAsync(user.Id);
        // A second owner's workspace shows that even a valid code cannot delete a workspace
        // outside the caller's reach: the reply is NotFound.
        var (_, other, otherOrgId) = await OwnerAsync();
        var foreign = await CreateWorkspaceAsync(other, otherOrgId, "Foreign");
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/softdelete-workspaces?Confirmcode={code}&WorkspaceId={foreign}")).StatusCode);
        // A wrong code gives BadRequest and leaves the workspace in place, so the same code still
        // works on the next line.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/api/softdelete-workspaces?Confirmcode=x{code}&WorkspaceId={trash}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/softdelete-workspaces?Confirmcode={code}&WorkspaceId={trash}")).StatusCode);
        // A soft delete keeps the row and only sets IsDeleted.
        Assert.True(await Db(db => db.Workspaces.Where(w => w.Id == trash).Select(w => w.IsDeleted).SingleAsync()));
        Assert.NotEqual(trash, await SelectedWorkspaceAsync(user.Id));

        await client.PutAsync($"/api/activate-workspace/{gone}", null);
        await client.DeleteAsync($"/api/workspaces?WorkspaceId={gone}");
        // The code is read again after the second request because each deletion needs the code
        // stored by its own request.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/delete-workspaces?Confirmcode={await DeletionOtpAsync(user.Id)}&WorkspaceId={gone}")).StatusCode);
        Assert.False(await Db(db => db.Workspaces.AnyAsync(w => w.Id == gone)));
        // With Trash soft-deleted and Gone removed, the selection has moved to Keep.
        Assert.Equal(keep, await SelectedWorkspaceAsync(user.Id));
        var list = await Json(await client.GetAsync("/api/get-active-organization-workspaces-list"));
        // The soft-deleted Trash is left out of the active list.
        Assert.Equal(new[] { keep }, list["data"]!.Select(x => (int)x["id"]!));
    }

    [Fact]
    public async Task DeleteSeveralWorkspacesSoftAndHard()
    {
        var (user, client, orgId) = await OwnerAsync();
        var a = await CreateWorkspaceAsync(client, orgId, "A");
        var keep = await CreateWorkspaceAsync(client, orgId, "Keep");
        var b = await CreateWorkspaceAsync(client, orgId, "B");
        var c = await CreateWorkspaceAsync(client, orgId, "C");
        // A document in C shows that the hard removal at the end also removes the workspace's
        // documents.
        var doc = await Db(async db =>
        {
            var d = new Document { Title = "Contract", WorkspaceId = c, CreatedAt = DateTime.UtcNow };
            db.Documents.Add(d);
            await db.SaveChangesAsync();
            return d.Id;
        });

        // One id in the list that matches no workspace makes the whole verify call fail with
        // NotFound.
        var verify = new HttpRequestMessage(HttpMethod.Delete, "/api/verify-remove-all-workspaces") { Content = JsonContent.Create(new[] { a, 999999 }) };
        Assert.Equal(HttpStatusCode.NotFound, (await client.SendAsync(verify)).StatusCode);
        // An empty list fails after the commit: the reply still comes from the handler.
        foreach (var path in new[] { "softremove-all-workspaces", "remove-all-workspaces" })
            Assert.Equal(500, (int)(await Json(await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"/api/{path}?ConfirmCode=0") { Content = JsonContent.Create(Array.Empty<int>()) })))["statusCode"]!);

        // A is made the selected workspace first, so removing it must move the selection.
        await client.PutAsync($"/api/activate-workspace/{a}", null);
        await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "/api/verify-remove-all-workspaces") { Content = JsonContent.Create(new[] { a, b }) });
        // The code comes from the verify call just before it, which covers the same ids, A and B.
        var soft = new HttpRequestMessage(HttpMethod.Delete, $"/api/softremove-all-workspaces?ConfirmCode={await DeletionOtpAsync(user.Id)}") { Content = JsonContent.Create(new[] { a, b }) };
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(soft)).StatusCode);
        Assert.Equal(2, await Db(db => db.Workspaces.CountAsync(w => (w.Id == a || w.Id == b) && w.IsDeleted)));
        // After A and B are removed, the owner still has exactly one selected workspace.
        Assert.Equal(1, await Db(db => db.UserWorkspaces.CountAsync(uw => uw.UserId == user.Id && uw.IsSelected)));
        // The code is cleared once it has been used, so it cannot confirm a second removal.
        Assert.Null(await DeletionOtpAsync(user.Id));

        await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "/api/verify-remove-all-workspaces") { Content = JsonContent.Create(new[] { c }) });
        var hard = new HttpRequestMessage(HttpMethod.Delete, $"/api/remove-all-workspaces?ConfirmCode={await DeletionOtpAsync(user.Id)}") { Content = JsonContent.Create(new[] { c }) };
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(hard)).StatusCode);
        // The hard removal took C's document with it.
        Assert.False(await Db(db => db.Documents.AnyAsync(d => d.Id == doc)));
        // With A and B soft-deleted and C removed, Keep is the only workspace left to select.
        Assert.Equal(keep, await SelectedWorkspaceAsync(user.Id));
    }

    [Fact]
    public async Task AddAnExistingUserToAWorkspace()
    {
        var (_, client, orgId) = await OwnerAsync();
        var ws = await CreateWorkspaceAsync(client, orgId, "Sales");
        var (member, _) = await TestUsers.CreateAsync(factory);

        // The invitation to an existing user succeeds for that user's e-mail.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/send-adding-invitation", new { organizationId = orgId, workspaceId = ws, email = member.Email, role = "Editor" })).StatusCode);
        // An e-mail that belongs to no user is answered with NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/assign-role", new { organizationId = orgId, workspaceId = ws, email = "nobody@example.com", role = "Editor" })).StatusCode);
        await client.PostAsJsonAsync("/api/assign-role", new { organizationId = orgId, workspaceId = ws, email = member.Email, role = "Editor" });
        // A second assignment to the same user and workspace changes the role to Viewer instead of
        // adding another link, which the count of 1 below confirms.
        var second = await Json(await client.PostAsJsonAsync("/api/assign-role", new { organizationId = orgId, workspaceId = ws, email = member.Email, role = "Viewer" }));
        Assert.Equal("Viewer", (string)second["role"]!);
        Assert.Equal(1, await Db(db => db.UserWorkspaces.CountAsync(uw => uw.UserId == member.Id && uw.WorkspaceId == ws)));
    }

    [Fact]
    public async Task TeamMembers()
    {
        var (owner, client, orgId) = await OwnerAsync();
        var sales = await CreateWorkspaceAsync(client, orgId, "Sales");
        var legal = await CreateWorkspaceAsync(client, orgId, "Legal");
        // The role is written straight to the database and owned by the owner, so the team calls
        // can refer to it by id.
        var roleId = await Db(async db => { var r = new Role { Name = "Signer", UserId = owner.Id, CreatedAt = DateTime.UtcNow }; db.Roles.Add(r); await db.SaveChangesAsync(); return r.Id; });
        var email = $"{Guid.NewGuid():N}@example.com";

        // roleId is sent as a string here, while the update below sends it as a number.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/teams", new { email, roleId = roleId.ToString(), firstName = "Carol", lastName = "Staff", workspacesIDs = new[] { sales, legal } })).StatusCode);
        // The same e-mail again, even with other workspaces, is refused with Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("/api/teams", new { email, roleId = roleId.ToString(), firstName = "Carol", lastName = "Staff", workspacesIDs = new[] { sales } })).StatusCode);
        // A member with no workspaces is refused with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/teams", new { email = "x" + email, roleId = roleId.ToString(), firstName = "D", lastName = "S", workspacesIDs = Array.Empty<int>() })).StatusCode);

        // The name filter "CAROL" finds the member "Carol" despite the different case.
        var page = await Json(await client.PostAsJsonAsync("/api/teams/get-teams", new { pageNo = 0, pageSize = 10, filterBy = "name", name = "CAROL" }));
        var member = page["data"]!["data"]!.Single();
        var id = (int)member["id"]!;
        Assert.EndsWith(DateTime.UtcNow.Year.ToString(), (string)member["createdAtDate"]!);
        // Order() sorts the ids first, so the check does not depend on the order of the reply.
        Assert.Equal(new[] { sales, legal }, (await Json(await client.GetAsync($"/api/teams/{id}")))["data"]!["userWorkspaces"]!.Select(x => (int)x).Order());

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/teams/{id}", new { email, roleId, firstName = "Carola", lastName = "Staff", workspacesIDs = new[] { legal } })).StatusCode);
        // After the update leaves only Legal, Legal is the member's selected workspace.
        Assert.Equal(legal, await SelectedWorkspaceAsync(id));
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/teams/update-status", new { id, isActive = true })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/api/teams/resend-email?Id={id}", null)).StatusCode);
        var ddl = await Json(await client.GetAsync("/api/teams/DDL"));
        // The DDL groups workspaces under their organization, and this owner's organization holds
        // both.
        Assert.Equal(2, ddl["data"]!.Single(o => (int)o["organizationId"]! == orgId)["workspaces"]!.Count());
        // The list holds active members: an invitee is Pending until it accepts.
        await Db(db => db.Users.Where(u => u.Id == id).ExecuteUpdateAsync(s => s.SetProperty(u => u.Status, UserStatus.Active)));
        Assert.Contains((await Json(await client.GetAsync("/api/teams/list")))["data"]!, u => (int)u["id"]! == id);

        // A staff member of the same owner removes the member.
        var (staff, staffClient) = await TestUsers.CreateAsync(factory, "User Staff");
        await Db(async db => { (await db.Users.FindAsync(staff.Id))!.ParentId = owner.Id; return await db.SaveChangesAsync(); });
        var delete = new HttpRequestMessage(HttpMethod.Delete, "/api/teams") { Content = JsonContent.Create(new[] { id }) };
        // The staff user's delete of the owner's member succeeds, and the user row is removed, not
        // only flagged.
        Assert.Equal(HttpStatusCode.OK, (await staffClient.SendAsync(delete)).StatusCode);
        Assert.False(await Db(db => db.Users.AnyAsync(u => u.Id == id)));
    }

    [Fact]
    public async Task RolesAndPermissions()
    {
        var (owner, client, _) = await OwnerAsync();
        // The permission names are looked up by text so the test does not depend on their stored
        // ids.
        var names = await Json(await client.GetAsync("/api/Acess-with-ids"));
        var dashboard = (int)names.First(n => (string)n["name"]! == "Dashboard")["id"]!;
        var documents = (int)names.First(n => (string)n["name"]! == "Documents")["id"]!;
        // The Guid gives a role name that no earlier run can have used.
        var name = $"Signer {Guid.NewGuid():N}";

        // A role with no permissions is refused with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/roles", new { name, permissions = Array.Empty<object>() })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/roles", new { name, permissions = new[] { new { permissionNameId = 999999 } } })).StatusCode);
        // One unknown permission id fails the whole call even beside a valid one, and nothing is
        // saved, since the same name is accepted on the next line without a Conflict.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/roles", new { name, permissions = new[] { new { permissionNameId = dashboard }, new { permissionNameId = 999999 } } })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/roles", new { name, permissions = new[] { new { permissionNameId = dashboard, isCreate = true } } })).StatusCode);
        // "Other" gives the name filter below a role that it must leave out.
        await client.PostAsJsonAsync("/api/roles", new { name = "Other", permissions = new[] { new { permissionNameId = dashboard } } });

        // A staff member of the owner shares the owner's roles and their names.
        var (staff, staffClient) = await TestUsers.CreateAsync(factory, "User Staff");
        await Db(async db => { (await db.Users.FindAsync(staff.Id))!.ParentId = owner.Id; return await db.SaveChangesAsync(); });
        // The staff user is refused with Conflict because the owner already has a role with that
        // name.
        Assert.Equal(HttpStatusCode.Conflict, (await staffClient.PostAsJsonAsync("/api/roles", new { name, permissions = new[] { new { permissionNameId = dashboard } } })).StatusCode);

        var page = await Json(await staffClient.PostAsJsonAsync("/api/get-roles", new { pageNo = 0, pageSize = 10, name = "Signer" }));
        // The filter "Signer" matches only the new role, not "Other".
        Assert.Equal(1, (int)page["totalCount"]!);
        var role = page["data"]!.Single();
        var roleId = (int)role["roleId"]!;
        Assert.True((bool)role["permissions"]!.Single()["isCreate"]!);
        // The permission's CreatedAt is set to the current UTC day.
        Assert.Equal(DateTime.UtcNow.Date, await Db(db => db.Permissions.Where(p => p.RoleId == roleId).Select(p => p.CreatedAt.Date).SingleAsync()));

        Assert.Equal(name, (string)(await Json(await client.GetAsync($"/api/roles/{roleId}")))["name"]!);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/roles-permission?RoleId={roleId}&AccessId={dashboard}")).StatusCode);
        // Asking for a permission the role lacks is answered with NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/roles-permission?RoleId={roleId}&AccessId={documents}")).StatusCode);

        // This update replaces the permissions with Documents alone, with view and delete set.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/roles?id={roleId}", new { name, permissions = new[] { new { permissionNameId = documents, isView = true, isDelete = true } } })).StatusCode);
        // update-roles takes plain ids and adds Dashboard back, while the Documents row keeps its
        // IsDelete flag, as the checks below show.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/update-roles/{roleId}", new { name = name + " 2", permissionNameId = new[] { documents, dashboard } })).StatusCode);
        var perms = await Db(db => db.Permissions.Where(p => p.RoleId == roleId).OrderBy(p => p.PermissionNameId).ToListAsync());
        Assert.Equal(new[] { dashboard, documents }, perms.Select(p => p.PermissionNameId).Order());
        Assert.True(perms.Single(p => p.PermissionNameId == documents).IsDelete);

        await Db(async db => { (await db.Users.FindAsync(staff.Id))!.RoleId = roleId; return await db.SaveChangesAsync(); });
        // A role that a user holds cannot be deleted: the call gives BadRequest, and the delete
        // succeeds only after the link is cleared.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "/api/roles") { Content = JsonContent.Create(new[] { roleId }) })).StatusCode);
        await Db(async db => { (await db.Users.FindAsync(staff.Id))!.RoleId = null; return await db.SaveChangesAsync(); });
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "/api/roles") { Content = JsonContent.Create(new[] { roleId }) })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/roles/{roleId}")).StatusCode);
    }

    [Fact]
    public async Task RequestTypes()
    {
        var (_, client, orgId) = await OwnerAsync();
        var ws = await CreateWorkspaceAsync(client, orgId, "Sales");
        // A reason with no workspaces is refused with Conflict, not BadRequest.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("/api/typerequest", new { name = "None", type = RequestMode.Decline, workSpaceIds = Array.Empty<int>() })).StatusCode);
        await client.PostAsJsonAsync("/api/typerequest", new { name = "Wrong amount", type = RequestMode.Revision, workSpaceIds = new[] { ws } });
        await client.PostAsJsonAsync("/api/typerequest", new { name = "Changed mind", type = RequestMode.Cancel, workSpaceIds = new[] { ws } });

        // Each mode lists only its own reasons of the selected workspace.
        var cancel = await Json(await client.PostAsJsonAsync("/api/typerequest/getall", new { pageNo = 0, pageSize = 10, type = RequestMode.Cancel }));
        var reason = cancel["data"]!.Single();
        Assert.Equal("Changed mind", (string)reason["name"]!);
        var id = (int)reason["id"]!;
        // createdAt_Date comes back as formatted text ending with the current year.
        Assert.EndsWith(DateTime.UtcNow.Year.ToString(), (string)reason["createdAt_Date"]!);

        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/typerequest/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/typerequest/{id}", new { name = "Changed plans", type = RequestMode.Cancel, workSpaceIds = new[] { ws } })).StatusCode);
        var delete = new HttpRequestMessage(HttpMethod.Delete, "/api/typerequest") { Content = JsonContent.Create(new[] { id }) };
        // The reason is deleted by id in the body of a DELETE request.
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(delete)).StatusCode);
    }

    [Fact]
    public async Task PolicyConditions()
    {
        // No organization or workspace is needed here, so TestUsers is used directly instead of
        // OwnerAsync.
        var (user, client) = await TestUsers.CreateAsync(factory);
        var created = await Json(await client.PostAsJsonAsync("/api/policy-conditions", new { userId = user.Id, policyVersion = "v1" }));
        var id = (int)created["data"]!["id"]!;
        // Creating the acceptance also sets IsAcceptedPolicyConditions on the user row.
        Assert.True(await Db(db => db.Users.Where(u => u.Id == user.Id).Select(u => u.IsAcceptedPolicyConditions).SingleAsync()));

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/policy-conditions", new { id, userId = user.Id, policyVersion = "v2" })).StatusCode);
        // Updating an id that matches no record is answered with NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync("/api/policy-conditions", new { id = 999999, userId = user.Id, policyVersion = "v2" })).StatusCode);
        // This list comes back as a bare array, without a data wrapper.
        Assert.Contains((await Json(await client.GetAsync("/api/policy-conditions"))), x => (int)x["id"]! == id);
        Assert.Equal("v2", (string)(await Json(await client.GetAsync($"/api/policy-conditions/{id}")))["policyVersion"]!);

        // An empty id list is refused with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "/api/policy-conditions") { Content = JsonContent.Create(Array.Empty<int>()) })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "/api/policy-conditions") { Content = JsonContent.Create(new[] { id }) })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/policy-conditions/{id}")).StatusCode);
    }

    [Fact]
    public async Task UserDashboard()
    {
        var (user, client, orgId) = await OwnerAsync();
        var ws = await CreateWorkspaceAsync(client, orgId, "Sales");
        var now = DateTime.UtcNow;
        var (docId, messageId) = await Db(async db =>
        {
            // The indexes 0 to 2 set the order of the dashboard cards, which the reorder below
            // swaps.
            var cards = new[] { "Draft Documents", "Sent Documents", "Cancelled Documents" };
            for (var i = 0; i < cards.Length; i++) db.organizationCardIndexings.Add(new OrganizationCardIndexing { OrganizationId = orgId, CardName = cards[i], Index = i });
            var draft = new Document { Title = "Draft", WorkspaceId = ws, CreatedAt = now, Status = DocumentStatus.Draft };
            // First day of the month before last: the period before "lastmonth".
            db.Documents.Add(new Document { Title = "Old", WorkspaceId = ws, Status = DocumentStatus.Draft, CreatedAt = new DateTime(now.Year, now.Month, 1).AddMonths(-2) });
            // The template is the only document the test expects under recentDocuments.
            db.Documents.Add(new Document { Title = "Template", WorkspaceId = ws, Type = DocumentType.Template, CreatedAt = now });
            db.Documents.Add(draft);
            // This save gives draft.Id, which the assignee and group need; the second save gives
            // the ids that the activity and message then use.
            await db.SaveChangesAsync();
            var assignee = new Assignee { DocumentId = draft.Id, FirstName = "Zed" };
            db.Assignees.Add(assignee);
            var group = new Group { DocumentId = draft.Id };
            db.Groups.Add(group);
            await db.SaveChangesAsync();
            // This activity is expected back as the text "Assigned Draft to Zed".
            db.Activities.Add(new Activity { DocumentId = draft.Id, Type = ActivityType.Assigned, AssignTo = assignee.Id, PerformBy = user.Id, CreatedAt = now });
            var message = new Message { GroupId = group.Id, AssigneeId = assignee.Id, TextMessage = "hi", CreatedAt = now };
            db.Messages.Add(message);
            db.RenewalRequests.Add(new RenewalRequest { UserId = user.Id, DocumentId = draft.Id, AssigneeId = assignee.Id, Reason = "late", CreatedAt = now });
            await db.SaveChangesAsync();
            return (draft.Id, message.Id);
        });

        // Finds a card by its name, so the checks do not depend on the card order that the reorder
        // changes.
        JToken Card(JToken stats, string name) => stats["data"]!["viewCards"]!.Single(c => (string)c["cardName"]! == name);
        // Only the new draft counts in each of these periods; "Old" is two months back and falls
        // outside them.
        foreach (var type in new[] { "today", "thisweek", "thismonth" })
            Assert.Equal(1, (int)Card(await Json(await client.GetAsync($"/api/dashboard?type={type}")), "Draft Documents")["count"]!);
        var lastMonth = await Json(await client.GetAsync("/api/dashboard?type=lastmonth"));
        // previousCount for "lastmonth" is 1 because "Old" lies in the month before last.
        Assert.Equal(1, (int)Card(lastMonth, "Draft Documents")["previousCount"]!);
        var today = await Json(await client.GetAsync("/api/dashboard?type=today"));
        Assert.Equal("Template", (string)today["data"]!["recentDocuments"]!.Single()["title"]!);
        Assert.Equal("Assigned Draft to Zed", (string)today["data"]!["recentActivities"]!.Single()["type"]!);
        // A dashboard request without a type is refused with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/dashboard")).StatusCode);

        var cardIds = await Db(db => db.organizationCardIndexings.Where(c => c.OrganizationId == orgId).OrderBy(c => c.Index).Select(c => c.Id).ToListAsync());
        // Index 0 belongs to "Draft Documents" and index 2 to "Cancelled Documents"; swapping them
        // puts "Cancelled Documents" first.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/dashboard/{orgId}", new[] { new { id = cardIds[0], index = 2 }, new { id = cardIds[2], index = 0 } })).StatusCode);
        Assert.Equal("Cancelled Documents", (string)(await Json(await client.GetAsync("/api/dashboard?type=today")))["data"]!["viewCards"]![0]!["cardName"]!);

        // Each day's header is the local date of the activities under it.
        var days = await Json(await client.GetAsync("/api/dashboard/all-activities"));
        Assert.All(days["data"]!, day => Assert.All(day["data"]!, a => Assert.Equal((string)day["date"]!, (string)a["date"]!)));

        // The chat list for the workspace holds the one seeded message.
        Assert.Equal(messageId, (int)(await Json(await client.GetAsync($"/api/dashboard/chats/{ws}")))["data"]!.Single()["messageId"]!);
        // The renewal list holds the one seeded request, for the draft.
        Assert.Equal(docId, (int)(await Json(await client.GetAsync("/api/dashboard/renewals")))["data"]!.Single()["documentId"]!);
        // The first removal succeeds and a second one finds nothing; with no messages left, the
        // chat list itself gives NotFound.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/dashboard/remove-chat/{messageId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/dashboard/remove-chat/{messageId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/dashboard/chats/{ws}")).StatusCode);
    }
}
