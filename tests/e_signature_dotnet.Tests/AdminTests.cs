/*
 * Drives the admin and billing HTTP endpoints through clients from AppFactory and checks the
 * results both in the JSON replies and directly in DatabaseContext. Every test makes its own users
 * with TestUsers.CreateAsync and uses Guid-based names and e-mails, so it never relies on an empty
 * database. Subscribe, GetJson and GetArray wrap the HTTP calls and parse the replies with
 * Newtonsoft. Db opens a fresh DI scope for each call, and some tests use it to seed rows or
 * rewrite ParentId before checking how the endpoints treat them.
 */
using System.Net;
using System.Net.Http.Json;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace e_signature_dotnet.Tests;

/// <summary>
/// xUnit runs the tests of one collection one after another, sharing the AppFactory, so another
/// test here cannot change rows between the dashboard's before and after reads.
/// </summary>
[Collection("app")]
public class AdminTests(AppFactory factory)
{
    // ---- admin side ----

    // The week's counts, countries, newest subscribers and revenue over rows this test makes: a
    // user and a payment of ten days ago and an unpaid payment stay out. The expected revenue is
    // random, so it is not read.
    [Fact]
    public async Task DashboardCountsTheUsersAndRevenueOfThePeriod()
    {
        var (_, admin) = await TestUsers.CreateAsync(factory, "Admin");
        async Task<JToken> Stats() => (await GetJson(admin, "/api/admin-dashboard?type=weekly"))["data"]!;
        // The four counts are read in a fixed order so the before and after arrays can be compared
        // element by element.
        static int[] Counts(JToken data) => new[] { "activeUsers", "blockedUsers", "expiredUsers", "renewedUsers" }.Select(k => (int)data[k]!).ToArray();
        // Sums actualRevenue over every entry of revenueStats, so the check depends only on the
        // total and not on how revenue is split across entries.
        static decimal Revenue(JToken data) => data["revenueStats"]!.Sum(r => (decimal)r["actualRevenue"]!);
        // The snapshot is taken before seeding, so every expectation below is a difference and
        // holds whatever rows earlier tests left.
        var before = await Stats();

        // The country is the first 8 hex characters of a new Guid, so countryStats has an entry
        // for it only because of this test's rows.
        var (name, country, now) = (Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N")[..8], DateTime.UtcNow);
        // Every seeded user shares the same first name and country and gets a unique e-mail.
        User Row(UserStatus status, SubscriptionStatus? subscription, DateTime createdAt) =>
            new() { FirstName = name, Email = $"{Guid.NewGuid():N}@example.com", UserRoleId = 1, Status = status, SubscriptionStatus = subscription, CountryCode = country, CreatedAt = createdAt };
        await Db(async db =>
        {
            // Active, Renewed and created now, this user raises both the active and the renewed
            // counts by one.
            var renewed = Row(UserStatus.Active, SubscriptionStatus.Renewed, now);
            // The organization belongs to the renewed user and holds one workspace, which gives
            // that subscriber one organization and one workspace.
            var workspace = new Workspace { Title = "WS", Organization = new Organization { Name = "Org", User = renewed } };
            // One plain document and one Template in the workspace give documentsCount 1 and
            // templatesCount 1.
            db.Documents.AddRange(new Document { Title = "Doc", Workspace = workspace }, new Document { Title = "Tpl", Workspace = workspace, Type = DocumentType.Template });
            // The blocked and expired user raises those two counts. The active user from ten days
            // ago falls outside the week, so the active count rises by only one.
            db.Users.AddRange(Row(UserStatus.Blocked, SubscriptionStatus.Expired, now), Row(UserStatus.Active, null, now.AddDays(-10)));
            // Only the paid 12.5 made now counts toward revenue: the paid 100 is ten days old and
            // the unpaid 50 is not paid.
            db.Payments.AddRange(new[] { (PaymentStatus.Paid, 12.5m, now), (PaymentStatus.Paid, 100m, now.AddDays(-10)), (PaymentStatus.Unpaid, 50m, now) }
                .Select(p => new Payment { User = renewed, PlanId = 1, Status = p.Item1, Amount = p.Item2, CreatedAt = p.Item3 }));
            // Saving the graph also inserts the renewed user, reached through the organization and
            // the payments.
            await db.SaveChangesAsync();
        });

        var after = await Stats();
        // Traced from the seed, each of active, blocked, expired and renewed rises by exactly one.
        Assert.Equal(Counts(before).Select(c => c + 1), Counts(after));
        // Three seeded users share the country, but the ten-day-old one is outside the week, which
        // leaves 2.
        Assert.Equal(2, (int)after["countryStats"]!.Single(c => (string)c["country"]! == country)["userCount"]!);
        // Single also asserts that only one of the three rows carrying this first name is listed
        // among the subscribers.
        var subscriber = after["subscriberStats"]!.Single(s => (string)s["firstName"]! == name);
        Assert.Equal([1, 1, 1, 1], new[] { "organizationsCount", "workspacesCount", "documentsCount", "templatesCount" }.Select(k => (int)subscriber[k]!));
        // 0 + 12.5 from the seeded payments; the 100 and the 50 leave the total unchanged.
        Assert.Equal(Revenue(before) + 12.5m, Revenue(after));
    }

    [Fact]
    public async Task PlansAreListedAndRepriced()
    {
        var (_, admin) = await TestUsers.CreateAsync(factory, "Admin");
        // Takes plan 1 by id and reads its current price, so the test works whatever price it
        // starts with.
        var monthly = (await GetArray(admin, "/api/plans")).Single(p => (int)p["id"]! == 1);
        var price = (decimal)monthly["price"]!;
        // The PUT body is an array of {id, price} pairs.
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync("/api/plans", new[] { new { id = 1, price = price + 1 } })).StatusCode);
        Assert.Equal(price + 1, (decimal)(await GetArray(admin, "/api/plans")).Single(p => (int)p["id"]! == 1)["price"]!);
        // Puts the old price back because the factory is shared; the reply is not checked.
        await admin.PutAsJsonAsync("/api/plans", new[] { new { id = 1, price } });
    }

    [Fact]
    public async Task RepricingNeedsKnownPlans()
    {
        var (_, admin) = await TestUsers.CreateAsync(factory, "Admin");
        // An id that matches no plan makes the whole request fail with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsJsonAsync("/api/plans", new[] { new { id = 999, price = 1 } })).StatusCode);
        // Only the text of the reply to an empty array is checked, not its status.
        Assert.Contains("No Record", await (await admin.PutAsJsonAsync("/api/plans", Array.Empty<object>())).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task StripeKeysAreSavedAndRead()
    {
        var (_, admin) = await TestUsers.CreateAsync(factory, "Admin");
        // A fresh key ensures the value read back can only come from this write.
        var key = "pk_test_" + Guid.NewGuid().ToString("N");
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/StripeSetting", new { stripePublicKey = key, stripePrivateKey = "sk_test_x" })).StatusCode);
        Assert.Equal(key, (string)(await GetJson(admin, "/api/StripeSetting"))["stripePublicKey"]!);
    }

    [Fact]
    public async Task BillingRefusesAdmins()
    {
        var (_, admin) = await TestUsers.CreateAsync(factory, "Admin");
        // The admin role gets 403 from the user billing endpoint.
        Assert.Equal(HttpStatusCode.Forbidden, (await admin.GetAsync("/api/billing")).StatusCode);
    }

    [Fact]
    public async Task SubscriberIsCreatedWithInvitationViewedAndListed()
    {
        var (_, admin) = await TestUsers.CreateAsync(factory, "Admin");
        // A unique plus-addressed e-mail keeps each run's subscriber separate.
        var email = $"sub+{Guid.NewGuid():N}@example.com";
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/subscribers", new { firstName = "Sam", lastName = "Sub", email })).StatusCode);
        // TestMail.WaitForAsync returns the mail sent to that address, which must hold the
        // invitation link.
        Assert.Contains("/auth/accept-invitation?token=", await TestMail.WaitForAsync(email));
        // A second create with the same e-mail is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("/api/subscribers", new { firstName = "Sam", lastName = "Again", email })).StatusCode);

        // The e-mail is escaped because a raw '+' in a query string reads as a space. "SA" still
        // finds "Sam", and the rows come back under "recentDocs".
        var row = (await GetJson(admin, $"/api/subscribers/getAll?Email={Uri.EscapeDataString(email)}&firstName=SA&status=active"))["recentDocs"]!.Single();
        var view = await GetJson(admin, $"/api/subscribers/{row["id"]}");
        // A subscriber created this way is shown with an organization named "MyOrganization".
        Assert.Equal("MyOrganization", (string)view["organizations"]![0]!["name"]!);
        Assert.StartsWith("https://ui-avatars.com/", (string)view["profileImage"]!);
    }

    [Fact]
    public async Task SubscriberIsEditedBlockedActivatedAndDeleted()
    {
        var (_, admin) = await TestUsers.CreateAsync(factory, "Admin");
        var (sub, _) = await TestUsers.CreateAsync(factory);
        // A second subscriber whose id goes into the body, to show that id is ignored.
        var (other, _) = await TestUsers.CreateAsync(factory);

        // The route names the subscriber; the id in the body is not used.
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync($"/api/subscribers/{sub.Id}", new { id = other.Id, firstName = "Edited" })).StatusCode);
        Assert.Equal("Edited", (string)(await GetJson(admin, $"/api/subscribers/{sub.Id}"))["firstName"]!);
        // "Test" is the first name the other user was created with, so it is unchanged.
        Assert.Equal("Test", (string)(await GetJson(admin, $"/api/subscribers/{other.Id}"))["firstName"]!);

        // The status is sent in lower case and is read back as "Blocked".
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync("/api/subscribers/update-subscriber-status", new { userId = sub.Id, status = "blocked" })).StatusCode);
        Assert.Equal("Blocked", (string)(await GetJson(admin, $"/api/subscribers/{sub.Id}"))["status"]!);
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync("/api/subscribers/update-subscriber-status", new { userId = sub.Id, status = "Active" })).StatusCode);

        // HttpClient.DeleteAsync cannot carry a body, so the id array goes in an explicit DELETE
        // request.
        var delete = new HttpRequestMessage(HttpMethod.Delete, "/api/subscribers") { Content = JsonContent.Create(new[] { sub.Id, other.Id }) };
        Assert.Equal(HttpStatusCode.OK, (await admin.SendAsync(delete)).StatusCode);
        // Checking the second id shows the delete covered the whole list, not just the first
        // entry.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/subscribers/{other.Id}")).StatusCode);
    }

    [Fact]
    public async Task PaymentsAreListedWithFilters()
    {
        var (_, admin) = await TestUsers.CreateAsync(factory, "Admin");
        var (user, client) = await TestUsers.CreateAsync(factory);
        await Subscribe(client, 2);
        // Today's UTC date is used as both ends of the range, which must include a payment made
        // just now.
        var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
        // The upper-cased e-mail checks that the filter ignores case; plan 2 is the yearly
        // package.
        var page = await GetJson(admin, $"/api/admin/payments?email={user.Email!.ToUpper()}&packageType=yearly&startDate={today}&endDate={today}");
        Assert.Equal("Yearly", (string)page["paginatedResponse"]!.Single()["packageType"]!);
        // The same user filtered by the monthly package finds nothing.
        Assert.Equal(0, (int)(await GetJson(admin, $"/api/admin/payments?email={user.Email}&packageType=monthly"))["totalRecords"]!);
        // A date range in 2000 excludes the payment.
        Assert.Equal(0, (int)(await GetJson(admin, $"/api/admin/payments?email={user.Email}&startDate=2000-01-01&endDate=2000-01-02"))["totalRecords"]!);
    }

    [Fact]
    public async Task StaffAreInvitedListedViewedEditedAndDeleted()
    {
        var (admin, client) = await TestUsers.CreateAsync(factory, "Admin");
        // The role is inserted directly and owned by the admin.
        var roleId = await NewRole(admin.Id);
        var emails = new[] { $"staff+{Guid.NewGuid():N}@example.com", $"staff+{Guid.NewGuid():N}@example.com", $"staff+{Guid.NewGuid():N}@example.com" };
        foreach (var email in emails)
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/staffManagement", new { firstName = "Stef", lastName = "Staff", email, roleId })).StatusCode);
        // The invitation link carries the invited e-mail escaped, as an "&email=" parameter.
        Assert.Contains("&email=" + Uri.EscapeDataString(emails[0]), await TestMail.WaitForAsync(emails[0]));

        var items = (JArray)(await GetJson(client, "/api/staffManagement"))["items"]!;
        // The list comes newest first, which is the reverse of the invitation order.
        Assert.Equal(emails.Reverse(), items.Select(i => (string)i["email"]!));
        // The last item is the first person invited.
        var id = (int)items.Last()["id"]!;
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/staffManagement/{id}", new { firstName = "Edited", lastName = "Staff", roleId })).StatusCode);
        var one = await GetJson(client, $"/api/staffManagement/{id}");
        // The invitation is still Pending after the edit, and userRole reads "Admin Staff".
        Assert.Equal(("Edited", "Admin Staff", "Pending"), ((string)one["firstName"]!, (string)one["userRole"]!, (string)one["invitationStatus"]!));

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/staffManagement/{id}")).StatusCode);
        // The two newest invitations are deleted in one request whose body holds their ids, after
        // the oldest was deleted by its route.
        var many = new HttpRequestMessage(HttpMethod.Delete, "/api/staffManagement") { Content = JsonContent.Create(items.Take(2).Select(i => (int)i["id"]!)) };
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(many)).StatusCode);
        // All three are gone, and the admin is new, so the list is empty.
        Assert.Empty((JArray)(await GetJson(client, "/api/staffManagement"))["items"]!);
    }

    [Fact]
    public async Task StaffMadeByAStaffMemberBelongToTheAdmin()
    {
        var (admin, adminClient) = await TestUsers.CreateAsync(factory, "Admin");
        var (member, memberClient) = await TestUsers.CreateAsync(factory, "Admin Staff");
        // Setting ParentId directly makes the staff member a child of the admin.
        await Db(db => db.Users.Where(u => u.Id == member.Id).ExecuteUpdateAsync(u => u.SetProperty(x => x.ParentId, admin.Id)));
        var email = $"staff+{Guid.NewGuid():N}@example.com";
        await memberClient.PostAsJsonAsync("/api/staffManagement", new { firstName = "New", lastName = "Staff", email, roleId = await NewRole(admin.Id) });

        // The admin's list holding the new e-mail shows that staff made by a member belong to the
        // member's parent.
        Assert.Contains(email, (await GetJson(adminClient, "/api/staffManagement")).ToString());
        var id = (int)((JArray)(await GetJson(memberClient, "/api/staffManagement"))["items"]!).Single(i => (string)i["email"]! == email)["id"]!;
        // The member can also see and delete staff that belong to the admin.
        Assert.Equal(HttpStatusCode.OK, (await memberClient.DeleteAsync($"/api/staffManagement/{id}")).StatusCode);
    }

    [Fact]
    public async Task StaffNeedANewEmailAndARole()
    {
        var (admin, client) = await TestUsers.CreateAsync(factory, "Admin");
        // An e-mail already in use gives 409.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("/api/staffManagement", new { firstName = "A", lastName = "B", email = admin.Email, roleId = 1 })).StatusCode);
        // roleId 0 gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/staffManagement", new { firstName = "A", lastName = "B", email = $"{Guid.NewGuid():N}@example.com", roleId = 0 })).StatusCode);
    }

    // ---- billing, as a User ----

    [Fact]
    public async Task PlansAndCurrentPackage()
    {
        var (_, client) = await TestUsers.CreateAsync(factory);
        var data = (await GetJson(client, "/api/billing"))["data"]!;
        Assert.Equal("Monthly", (string)data["finalResult"]!["monthly"]![0]!["name"]!);
        // Before any payment, currentPackage is an empty string rather than an id.
        Assert.Equal("", (string)data["currentPackage"]!);
        await Subscribe(client, 1);
        // After subscribing, currentPackage holds the chosen plan id.
        Assert.Equal(1, (int)(await GetJson(client, "/api/billing"))["data"]!["currentPackage"]!);
    }

    [Fact]
    public async Task ChoosingAPlanStoresPaymentAndCardAndMailsAReceipt()
    {
        var (user, client) = await TestUsers.CreateAsync(factory);
        // The card starts with 4, so the reply names VisaCard followed by the last four digits.
        var reply = await Subscribe(client, 1, "4000056655665556");
        Assert.Equal("VisaCard 5556", (string)reply["data"]!["paymentType"]!);
        var payment = await Db(db => db.Payments.SingleAsync(p => p.UserId == user.Id));
        Assert.Equal(PaymentStatus.Paid, payment.Status);
        // Plan 1 gives a period of about 30 days; the range allows for the time between the two
        // stamps.
        Assert.InRange((payment.EndDate - payment.StartDate).TotalDays, 29.9, 30.1);
        // The city sent by Subscribe is kept as billing information.
        Assert.Equal("Austin", (await Db(db => db.billingInfos.SingleAsync(b => b.UserId == user.Id))).City);
        var mail = await TestMail.WaitForAsync(user.Email!);
        Assert.Contains($"<td>{payment.TransactionId}</td>", mail);
        Assert.Contains("<td>VisaCard 5556</td>", mail);
    }

    [Fact]
    public async Task ChoosingAPlanRejectsBadCardsAndPlans()
    {
        var (user, client) = await TestUsers.CreateAsync(factory);
        // This 16-digit number starts with 12, which matches no card range, so the reply carries
        // 409 in its statusCode field.
        Assert.Equal(409, (int)(await Subscribe(client, 1, "1234567812345678"))["statusCode"]!);
        // An unknown plan gives 404 in the same field.
        Assert.Equal(404, (int)(await Subscribe(client, 999))["statusCode"]!);
        // Neither failed request stored a payment.
        Assert.False(await Db(db => db.Payments.AnyAsync(p => p.UserId == user.Id)));
    }

    [Fact]
    public async Task StaffPaysForTheAccountOwner()
    {
        var (owner, ownerClient) = await TestUsers.CreateAsync(factory);
        var (staff, staffClient) = await TestUsers.CreateAsync(factory, "User Staff");
        // Setting ParentId directly makes this user staff of the owner.
        await Db(db => db.Users.Where(u => u.Id == staff.Id).ExecuteUpdateAsync(u => u.SetProperty(x => x.ParentId, owner.Id)));

        // The staff member pays, and the owner's status changes to Subscribed.
        await Subscribe(staffClient, 2);
        Assert.Equal(SubscriptionStatus.Subscribed, await Db(db => db.Users.Where(u => u.Id == owner.Id).Select(u => u.SubscriptionStatus).SingleAsync()));
        await Subscribe(ownerClient, 1);
        // A second payment on an already subscribed account moves it to Renewed.
        Assert.Equal(SubscriptionStatus.Renewed, await Db(db => db.Users.Where(u => u.Id == owner.Id).Select(u => u.SubscriptionStatus).SingleAsync()));
        // Both payments are recorded on the owner.
        Assert.Equal(2, await Db(db => db.Payments.CountAsync(p => p.UserId == owner.Id)));
        // The staff member's history shows the owner's payments.
        Assert.Equal(2, (int)(await GetJson(staffClient, "/api/billing/histories"))["data"]!["totalCount"]!);
    }

    [Fact]
    public async Task BillingHistoryIsPaged()
    {
        var (_, client) = await TestUsers.CreateAsync(factory);
        // With no payment yet, the history returns 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/billing/histories")).StatusCode);
        await Subscribe(client, 1);
        await Subscribe(client, 2);
        // pageNo is zero-based: page 0 of size 1 over two payments leaves a next page.
        var data = (await GetJson(client, "/api/billing/histories?pageNo=0&pageSize=1"))["data"]!;
        Assert.True((bool)data["hasNext"]!);
        // The one entry shown is the later, yearly payment.
        Assert.Equal("Yearly", (string)data["viewAllBillingHistoryDtos"]!.Single()["subscriptionPlan"]!);
    }

    [Fact]
    public async Task ActiveBillingShowsThePlanAndCard()
    {
        var (_, client) = await TestUsers.CreateAsync(factory);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/billing/active")).StatusCode);
        // 5555555555554444 starts with 55, inside the 51 to 55 range.
        await Subscribe(client, 2, "5555555555554444", "11/29");
        var data = (await GetJson(client, "/api/billing/active"))["data"]!;
        Assert.Equal("Yearly", (string)data["duration"]!);
        // The last four digits come back as a number.
        Assert.Equal(4444, (int)data["lastFourDigits"]!);
        Assert.Equal("11/29", (string)data["cardExpiry"]!);
    }

    [Fact]
    public async Task SavedCardIsRemoved()
    {
        var (user, client) = await TestUsers.CreateAsync(factory);
        await Subscribe(client, 1);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync("/api/billing/remove-card")).StatusCode);
        Assert.False(await Db(db => db.billingInfos.AnyAsync(b => b.UserId == user.Id)));
        // A second removal finds no card and gives 409.
        Assert.Equal(HttpStatusCode.Conflict, (await client.DeleteAsync("/api/billing/remove-card")).StatusCode);
    }

    // ---- helpers ----

    private static async Task<JObject> Subscribe(HttpClient client, int planId, string card = "4242424242424242", string expiry = "12/30")
    {
        // Sends a fixed card and billing body; the city "Austin" is read back by another test.
        var response = await client.PostAsJsonAsync("/api/billing/choose-plan", new { planId, cardNumber = card, expirationDate = expiry, cvv = "123", cardHolderName = "Test User", city = "Austin", country = "US" });
        // PostAsJsonAsync does not throw on error statuses, so callers can read the statusCode of
        // a failed reply.
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Inserts a role owned by ownerId and returns the id set on save; the 6-character suffix keeps
    /// role names unique.
    /// </summary>
    private async Task<int> NewRole(int ownerId) => await Db(async db =>
    {
        var role = new Role { Name = "Support " + Guid.NewGuid().ToString("N")[..6], UserId = ownerId, CreatedAt = DateTime.UtcNow };
        db.Roles.Add(role);
        await db.SaveChangesAsync();
        return role.Id;
    });

    /// <summary>
    /// GetStringAsync throws on a non-success status, so any such reply fails the test here.
    /// </summary>
    private static async Task<JObject> GetJson(HttpClient client, string path) => JObject.Parse(await client.GetStringAsync(path));

    private static async Task<JArray> GetArray(HttpClient client, string path) => JArray.Parse(await client.GetStringAsync(path));

    /// <summary>
    /// Each call gets its own scope and DatabaseContext, so no tracked entities carry over and the
    /// context is disposed afterwards.
    /// </summary>
    private async Task<T> Db<T>(Func<DatabaseContext, Task<T>> work)
    {
        using var scope = factory.Services.CreateScope();
        return await work(scope.ServiceProvider.GetRequiredService<DatabaseContext>());
    }

    /// <summary>
    /// Returns a dummy 0 so the work can reuse the generic overload.
    /// </summary>
    private async Task Db(Func<DatabaseContext, Task> work) => await Db(async db => { await work(db); return 0; });
}
