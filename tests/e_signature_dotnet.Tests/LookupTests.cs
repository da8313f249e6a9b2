/*
 * Checks that the permission lookup lists menu names in a fixed order, with one list for ordinary
 * users and another for admins.
 */
using Newtonsoft.Json.Linq;

namespace e_signature_dotnet.Tests;

[Collection("app")]
public class LookupTests(AppFactory factory)
{
    [Fact]
    public async Task PermissionNamesComeInMenuOrder()
    {
        var (_, client) = await TestUsers.CreateAsync(factory);
        var user = JArray.Parse(await client.GetStringAsync("/api/lookups/permissionsName?IsAdmin=false"));
        // Names are lowercased before comparing, so casing may vary but order and spelling must
        // match exactly.
        Assert.Equal(new[] { "dashboard", "templates", "documents", "revision/decline requests", "trash", "organizations", "workspaces", "roles and permissions", "reporting", "billings", "profile" },
            user.Select(x => ((string)x["name"]!).ToLower()));
        var admin = JArray.Parse(await client.GetStringAsync("/api/lookups/permissionsName?IsAdmin=true"));
        Assert.Equal(new[] { "dashboard", "subscribers", "memberships", "staff management", "payments", "stripe settings", "profile" },
            admin.Select(x => ((string)x["name"]!).ToLower()));
    }
}
