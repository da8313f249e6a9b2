/*
 * Exercises the account, sign-in, profile and multi-factor endpoints end to end. Each test takes
 * HTTP clients from the shared AppFactory, calls the API, then checks status codes, JSON replies
 * and rows read back through a fresh DatabaseContext scope. Every test in the "app" collection
 * shares one factory and so one database, so each test builds its own users with NewEmail or
 * TestUsers.CreateAsync and never depends on earlier rows. Codes and link tokens are taken either
 * from the Users or OtpCodes tables or from the newest mail TestMail holds for an address. Several
 * tests write rows directly with ExecuteUpdateAsync to reach a state quickly.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace e_signature_dotnet.Tests;

/// <summary>
/// Joining the "app" collection gives this class the single AppFactory created for AppCollection,
/// and xUnit does not run the collection's classes in parallel with one another.
/// </summary>
[Collection("app")]
public class AccountTests(AppFactory factory)
{
    // ---- jobs ----

    [Fact]
    public async Task SoloRegistrationIsPendingUntilTheMailedTokenVerifiesIt()
    {
        var client = factory.CreateClient();
        var email = NewEmail();
        // Registration is posted as multipart form data, not JSON. AccountType "0" takes the path
        // that, by the asserts below, leaves the user Pending with one workspace link.
        var form = new MultipartFormDataContent
        {
            { new StringContent("Sam"), "FirstName" }, { new StringContent("Solo"), "LastName" },
            { new StringContent(email), "Email" }, { new StringContent("Secret#123"), "Password" }, { new StringContent("0"), "AccountType" }
        };
        // Registration succeeds, but sign-in with the right password is still refused with 403
        // until the mailed token is used.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/auth/register", form)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Login(client, email, "Secret#123")).StatusCode);

        // Include loads the workspace links so they can be counted. SingleAsync also shows the
        // address was stored once.
        var user = await Db(db => db.Users.Include(u => u.UserWorkspaces).SingleAsync(u => u.Email == email));
        Assert.Equal(UserStatus.Pending, user.Status);
        Assert.Single(user.UserWorkspaces);
        // LinkClient waits for the verification mail and sends its token as Bearer. verify-account
        // needs no body, and afterwards the same credentials sign in.
        Assert.Equal(HttpStatusCode.OK, (await (await LinkClient(email)).PostAsync("/api/auth/verify-account", null)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Login(client, email, "Secret#123")).StatusCode);
        // resend-email answers 404 for an address with no account and 200 for the registered one,
        // even after verification.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/auth/resend-email", new { email = NewEmail() })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/auth/resend-email", new { email })).StatusCode);
    }

    [Fact]
    public async Task BusinessRegistrationStoresTheOrganizationAndLogoAndRefusesATakenEmail()
    {
        var client = factory.CreateClient();
        var email = NewEmail();
        // Form is a local function, so the second registration sends a newly built body with the
        // same email. AccountType "1" with OrganizationDetail "true" takes the business path, and
        // the Logo travels as a file part named logo.png.
        MultipartFormDataContent Form() => new()
        {
            { new StringContent("Bea"), "FirstName" }, { new StringContent("Biz"), "LastName" }, { new StringContent(email), "Email" },
            { new StringContent("Secret#123"), "Password" }, { new StringContent("1"), "AccountType" }, { new StringContent("true"), "OrganizationDetail" },
            { new StringContent("Acme"), "OrganizationName" }, { new ByteArrayContent(new byte[] { 137, 80, 78, 71 }), "Logo", "logo.png" }
        };
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/auth/register", Form())).StatusCode);
        var user = await Db(db => db.Users.Include(u => u.Organizations).Include(u => u.UserWorkspaces).SingleAsync(u => u.Email == email));
        Assert.Equal("Acme", user.Organizations.Single().Name);
        // The organization keeps a Logo path under organization-profile/, not the uploaded bytes.
        Assert.StartsWith("organization-profile/", user.Organizations.Single().Logo);
        // A business account makes its new organization the active one and creates no workspace
        // link, the opposite of the solo case above.
        Assert.Equal(user.Organizations.Single().Id, user.ActiveOrganizationId);
        Assert.Empty(user.UserWorkspaces);
        // Registering the same email a second time gives 409 Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsync("/api/auth/register", Form())).StatusCode);
    }

    [Fact]
    public async Task SignInWithTheEmailOtpStepGivesATokenForTheRightCodeOnly()
    {
        // The user from TestUsers.CreateAsync signs in with Passw0rd!, the password every test
        // here uses for such users.
        var (user, _) = await TestUsers.CreateAsync(factory);
        // Email authentication is switched on directly in the row, so login takes the two-step
        // path.
        await Db(db => db.Users.Where(u => u.Id == user.Id).ExecuteUpdateAsync(s => s.SetProperty(u => u.IsEmailAuth, true)));
        var client = factory.CreateClient();

        // With no code sent, the login reply sets isEmailSent and gives a temporary token in
        // data.token, not a session.
        var step1 = await Json(await Login(client, user.Email, "Passw0rd!"));
        Assert.True((bool)step1["data"]!["isEmailSent"]!);
        var tempToken = (string)step1["data"]!["token"]!;
        // The code that was sent is read from the user row instead of from the mail.
        var code = (await Db(db => db.Users.SingleAsync(u => u.Id == user.Id))).OtpCode;

        // The wrong code is chosen to differ from the real one. If the real code is 000000 the
        // test sends 111111, so the request is always a mismatch, and a mismatch gives 409.
        Assert.Equal(HttpStatusCode.Conflict, (await Login(client, user.Email, "Passw0rd!", "000000" == code ? "111111" : "000000", tempToken)).StatusCode);
        var step2 = await Login(client, user.Email, "Passw0rd!", code, tempToken);
        Assert.Equal(HttpStatusCode.OK, step2.StatusCode);
        // The token from the second step is a working session token: a fresh Bearer client can
        // read /api/auth/me with it.
        Assert.Equal(HttpStatusCode.OK, (await Bearer((string)(await Json(step2))["data"]!["token"]!).GetAsync("/api/auth/me")).StatusCode);
        // The code is used up.
        Assert.Equal(HttpStatusCode.Conflict, (await Login(client, user.Email, "Passw0rd!", code, tempToken)).StatusCode);
    }

    [Fact]
    public async Task AdminSignInIsForAdminRolesOnly()
    {
        // Passing "Admin" gives the first user that role. The second user has the default role.
        var (admin, _) = await TestUsers.CreateAsync(factory, "Admin");
        var (plain, _) = await TestUsers.CreateAsync(factory);
        var client = factory.CreateClient();
        // admin-login needs both the right password and an admin role. A wrong password and a
        // non-admin user each give 401.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/auth/admin-login", new { email = admin.Email, password = "Passw0rd!" })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("/api/auth/admin-login", new { email = admin.Email, password = "wrong" })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("/api/auth/admin-login", new { email = plain.Email, password = "Passw0rd!" })).StatusCode);
    }

    [Fact]
    public async Task MeReportsTheSignedInUserAndSignOutEndsTheToken()
    {
        // The client returned with the user already carries that user's token.
        var (user, client) = await TestUsers.CreateAsync(factory);
        var me = await Json(await client.GetAsync("/api/auth/me"));
        Assert.Equal(user.Email, (string)me["data"]!["email"]!);

        // After logout the same token is refused on both /api/auth/me and /api/profile, so the
        // server ends the token; the client itself is unchanged.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/auth/logout", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/auth/me")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/profile")).StatusCode);
    }

    [Fact]
    public async Task EmailTwoFactorIsTurnedOnAndOffByMailedCodes()
    {
        var (user, client) = await TestUsers.CreateAsync(factory);
        // Step posts a body holding only otpCode to the given path and returns just the status.
        async Task<HttpStatusCode> Step(string path, string code) => (await client.PostAsJsonAsync(path, new { otpCode = code })).StatusCode;

        // An empty code starts the step and leaves a code on the user row. A non-empty wrong code
        // gives 400. The stored code, read back by OtpCodeOf, then turns IsEmailAuth on.
        Assert.Equal(HttpStatusCode.OK, await Step("/api/auth/two-factor-auth", ""));
        Assert.Equal(HttpStatusCode.BadRequest, await Step("/api/auth/two-factor-auth", "x"));
        Assert.Equal(HttpStatusCode.OK, await Step("/api/auth/two-factor-auth", await OtpCodeOf(user.Id)));
        Assert.True((await Db(db => db.Users.SingleAsync(u => u.Id == user.Id))).IsEmailAuth);

        // Turning the feature off follows the same two calls. A new code is read after the empty
        // request, because that request replaces the earlier one.
        Assert.Equal(HttpStatusCode.OK, await Step("/api/auth/disable-two-factor-auth", ""));
        Assert.Equal(HttpStatusCode.OK, await Step("/api/auth/disable-two-factor-auth", await OtpCodeOf(user.Id)));
        Assert.False((await Db(db => db.Users.SingleAsync(u => u.Id == user.Id))).IsEmailAuth);
    }

    [Fact]
    public async Task ForgottenPasswordIsResetWithTheLinkToken()
    {
        var (user, _) = await TestUsers.CreateAsync(factory);
        var client = factory.CreateClient();
        // forgot-password gives 200 for a registered address and 404 for one with no account.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/auth/forgot-password", new { email = user.Email })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/auth/forgot-password", new { email = NewEmail() })).StatusCode);

        // LinkClient carries the token from the reset mail just sent to this user.
        var linkClient = await LinkClient(user.Email);
        // A confirmPassword that differs gives 409. A matching pair then resets the password.
        Assert.Equal(HttpStatusCode.Conflict, (await linkClient.PostAsJsonAsync("/api/auth/reset-password", new { password = "New#Pass1", confirmPassword = "other" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await linkClient.PostAsJsonAsync("/api/auth/reset-password", new { password = "New#Pass1", confirmPassword = "New#Pass1" })).StatusCode);
        // After the reset the old password gives 401 and only the new one signs in.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Login(client, user.Email, "Passw0rd!")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Login(client, user.Email, "New#Pass1")).StatusCode);
    }

    [Fact]
    public async Task ProfileIsReadAndEditedAndItsPasswordChangedOnlyWithTheCurrentOne()
    {
        var (user, client) = await TestUsers.CreateAsync(factory);
        // GET /api/profile returns the profile fields at the top level of the JSON, not under data
        // as the auth replies do.
        Assert.Equal(user.Email, (string)(await Json(await client.GetAsync("/api/profile")))["email"]!);

        // Put sends a partial profile body and returns only the status.
        async Task<HttpStatusCode> Put(object body) => (await client.PutAsJsonAsync("/api/profile", body)).StatusCode;
        // Names alone update without any password.
        Assert.Equal(HttpStatusCode.OK, await Put(new { firstName = "Renamed", lastName = "User" }));
        // Each of these password changes gives 409: a wrong current password, a new password and
        // confirmation that differ, and a new password equal to the current one.
        Assert.Equal(HttpStatusCode.Conflict, await Put(new { firstName = "Renamed", password = "wrong", newPassword = "New#1", confirmPassword = "New#1" }));
        Assert.Equal(HttpStatusCode.Conflict, await Put(new { firstName = "Renamed", password = "Passw0rd!", newPassword = "New#1", confirmPassword = "New#2" }));
        Assert.Equal(HttpStatusCode.Conflict, await Put(new { firstName = "Renamed", password = "Passw0rd!", newPassword = "Passw0rd!", confirmPassword = "Passw0rd!" }));
        // The current password alone changes nothing but the names.
        Assert.Equal(HttpStatusCode.OK, await Put(new { firstName = "Renamed", password = "Passw0rd!" }));
        // The right current password with a matching new pair succeeds.
        Assert.Equal(HttpStatusCode.OK, await Put(new { firstName = "Renamed", password = "Passw0rd!", newPassword = "New#1", confirmPassword = "New#1" }));

        Assert.Equal("Renamed", (string)(await Json(await client.GetAsync("/api/profile")))["firstName"]!);
        // A brand-new client signs in with New#1, which shows the change was stored.
        Assert.Equal(HttpStatusCode.OK, (await Login(factory.CreateClient(), user.Email, "New#1")).StatusCode);
    }

    [Fact]
    public async Task ProfilePhotoIsStoredAndCoverIsSetByColourOrImage()
    {
        var (user, client) = await TestUsers.CreateAsync(factory);
        // The photo is sent as a multipart file part named ImageProfile.
        var photo = new MultipartFormDataContent { { new ByteArrayContent("GIF89a"u8.ToArray()), "ImageProfile", "me.gif" } };
        var reply = await Json(await client.PutAsync("/api/profile/UpdateProfileImage", photo));
        // The reply's data.imagePath is a stored path under profile/.
        Assert.StartsWith("profile/", (string)reply["data"]!["imagePath"]!);

        // With isCoverPhoto false, the color string is stored and read back as coverColor.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/profile/update-cover-image", new { isCoverPhoto = false, color = "#123456" })).StatusCode);
        Assert.Equal("#123456", (string)(await Json(await client.GetAsync("/api/profile")))["coverColor"]!);
        // coverPhotoId -1 matches no cover and gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync("/api/profile/update-cover-image", new { isCoverPhoto = true, coverPhotoId = -1 })).StatusCode);
        // get-cover-images returns groups that each have a type and a covers list. The first cover
        // of each group is kept, keyed by type. ToDictionary would throw if a type appeared twice.
        var covers = (await Json(await client.GetAsync("/api/profile/get-cover-images")))["data"]!.ToDictionary(g => (string)g["type"]!, g => g["covers"]![0]!);
        // Exactly the three types Color, Gradient and Texture are expected, compared in sorted
        // order.
        Assert.Equal(new[] { "Color", "Gradient", "Texture" }, covers.Keys.Order());
        // Texture is left out. For Color the profile's coverPhoto must equal the cover's color,
        // for Gradient its image, and coverPhotoType must equal the group's type name.
        foreach (var (type, cover) in covers.Where(c => c.Key != "Texture"))
        {
            Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/profile/update-cover-image", new { isCoverPhoto = true, coverPhotoId = (int)cover["id"]! })).StatusCode);
            var profile = await Json(await client.GetAsync("/api/profile"));
            Assert.Equal((type, (string)cover[type == "Color" ? "color" : "image"]!), ((string)profile["coverPhotoType"]!, (string)profile["coverPhoto"]!));
        }
        // The Gradient cover's image value is a path the app itself serves with 200.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync((string)covers["Gradient"]["image"]!)).StatusCode);
    }

    [Fact]
    public async Task EmailIsChangedThroughPasswordAndTwoCodes()
    {
        var (user, client) = await TestUsers.CreateAsync(factory);
        var newEmail = NewEmail();
        // The password travels in the query string, so "!" is sent as %21. A wrong password gives
        // 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/profile/prf-verify-pass?password=wrong")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/profile/prf-verify-pass?password=Passw0rd%21")).StatusCode);
        // Checking the password leaves a code on the user row, and prf-otp-code accepts that code.
        var passwordCode = await OtpCodeOf(user.Id);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/profile/prf-otp-code?otp={passwordCode}")).StatusCode);
        // The code of the password step sets no address that was not itself sent a code.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/api/profile/prf-verify-new-otp?otp={passwordCode}&email={NewEmail()}")).StatusCode);
        // prf-email sends a code to the new address. A malformed code for that address is then
        // refused with 400.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/profile/prf-email?email={newEmail}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/api/profile/prf-verify-new-otp?otp=x&email={newEmail}")).StatusCode);
        // The mailed code is the first standalone six-digit number in the newest mail to the new
        // address.
        var mailedCode = Regex.Match((await TestMail.WaitForAsync(newEmail))!, @"\b\d{6}\b").Value;
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/profile/prf-verify-new-otp?otp={mailedCode}&email={newEmail}")).StatusCode);
        // The stored email changes only once the new address's own code is verified.
        Assert.Equal(newEmail, (await Db(db => db.Users.SingleAsync(u => u.Id == user.Id))).Email);
    }

    [Fact]
    public async Task InvitedUserSetsTheFirstPasswordOnce()
    {
        // The admin's client invites a user through /api/subscribers. The invited user has no
        // password yet.
        var (_, admin) = await TestUsers.CreateAsync(factory, "Admin");
        var email = NewEmail();
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/subscribers", new { firstName = "Ivy", lastName = "Invited", email })).StatusCode);
        // LinkClient acts with the token from the invitation mail.
        var client = await LinkClient(email);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/profile/set-new-profile")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/profile/set-new-profile", new { password = "First#1" })).StatusCode);
        // A second set-new-profile gives 409, so the invitation link sets a password only once.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PutAsJsonAsync("/api/profile/set-new-profile", new { password = "Again#1" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Login(factory.CreateClient(), email, "First#1")).StatusCode);
    }

    [Fact]
    public async Task MfaEmailCodeIsVerifiedOnceAndMarksTheUserVerified()
    {
        var (user, client) = await TestUsers.CreateAsync(factory);
        // send-otp stores one OtpCodes row for this user. SingleAsync fails the test if there are
        // none or several.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/Otp/send-otp", new { targetType = 0, otpType = 0 })).StatusCode);
        var code = (await Db(db => db.OtpCodes.SingleAsync(o => o.UserId == user.Id))).Code;

        async Task<HttpStatusCode> Verify(string c) => (await client.PostAsJsonAsync("/api/Otp/verify-otp", new { targetType = 0, otpType = 0, otpCode = c })).StatusCode;
        // The wrong code is chosen to differ from the real one. The right code gives 202 Accepted,
        // and reusing it gives 400, so each code works once.
        Assert.Equal(HttpStatusCode.BadRequest, await Verify(code == "100000" ? "100001" : "100000"));
        Assert.Equal(HttpStatusCode.Accepted, await Verify(code));
        Assert.Equal(HttpStatusCode.BadRequest, await Verify(code));

        // verify-complete takes an empty JSON object and stamps LastMfaVerifiedAt on the user.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/profile/2fa/verify-complete", JsonContent.Create(new { }))).StatusCode);
        Assert.NotNull((await Db(db => db.Users.SingleAsync(u => u.Id == user.Id))).LastMfaVerifiedAt);
    }

    [Fact]
    public async Task AuthenticatorKeyIsSetReadAndRemoved()
    {
        var (user, client) = await TestUsers.CreateAsync(factory);
        var id = user.Id.ToString();
        // Key posts the user id as a string and parses the reply that holds the stored key.
        async Task<JObject> Key() => await Json(await client.PostAsJsonAsync("/api/authenticator/auth-token", new { userId = id }));

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/authenticator/set-auth-token", new { userId = id, token = "JBFHX9CSUMMI2IFV" })).StatusCode);
        // The key reads back unchanged after it is set.
        Assert.Equal("JBFHX9CSUMMI2IFV", (string)(await Key())["data"]!["authenticatorKey"]!);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/authenticator/remove-auth-token", new { userId = id })).StatusCode);
        // After removal the cast to string? yields null, which holds whether the property is a
        // JSON null or absent.
        Assert.Null((string?)(await Key())["data"]!["authenticatorKey"]);
        // An id that matches no user gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/authenticator/auth-token", new { userId = "-1" })).StatusCode);
    }

    [Fact]
    public async Task MfaAndLogoutPoliciesAreStoredAndEnforcedMfaReachesSubUsers()
    {
        var (owner, client) = await TestUsers.CreateAsync(factory);
        // A sub-user with ParentId set to the owner is added straight to the database. It has no
        // password because it never signs in here.
        var sub = await Db(async db =>
        {
            var u = new User { Email = NewEmail(), ParentId = owner.Id, UserRoleId = 2, CreatedAt = DateTime.UtcNow };
            db.Users.Add(u);
            await db.SaveChangesAsync();
            return u;
        });
        var id = owner.Id.ToString();
        // The four policy calls run in order before the rows are read. The sub-user's Is2FaEnabled
        // is checked below, after the enforced-MFA setting.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/profile/toggle-enforced-mfa", new { userId = id, isMfa = true })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/profile/enable-mfa", new { userId = id })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/profile/configure-mfa-session", new { userId = id, timeoutType = 1 })).StatusCode);
        // hour and minute are sent as numbers, but the final assert reads them back as the strings
        // "2" and "30".
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/profile/configure-logout-session", new { userId = id, logoutTimeoutType = 1, hour = 2, minute = 30 })).StatusCode);
        // A list that names only an unknown id gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync("/api/profile/update-2fa-enabled", new { userIdList = new[] { -1 }, is2FaEnabled = true })).StatusCode);

        var rows = await Db(db => db.Users.Where(u => u.Id == owner.Id || u.Id == sub.Id).ToDictionaryAsync(u => u.Id));
        Assert.True(rows[owner.Id].Is2FaEnabled && rows[sub.Id].Is2FaEnabled && rows[owner.Id].IsAdmin2FaConfigured);
        // timeoutType 1 and logoutTimeoutType 1 both read back as Custom.
        Assert.Equal((TimeoutTypeEnum.Custom, LogoutTimeoutTypeEnum.Custom, "2", "30"),
            (rows[owner.Id].MfaTimeoutType, rows[owner.Id].LogoutTimeoutType, rows[owner.Id].LogoutTimeoutHour, rows[owner.Id].LogoutTimeoutMinute));
    }

    // ---- rules the jobs rest on ----

    [Fact]
    public async Task TokenIssuedBeforeTheSessionResetIsRefused()
    {
        var (user, client) = await TestUsers.CreateAsync(factory);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/auth/me")).StatusCode);
        // The midnight worker moves the date forward; the token still carries today's.
        await Db(db => db.Users.Where(u => u.Id == user.Id).ExecuteUpdateAsync(s => s.SetProperty(u => u.LastSessionResetDate, DateTime.UtcNow.Date.AddDays(1))));
        // Once LastSessionResetDate is later than the date the token carries, /api/auth/me gives
        // 401, although the same token worked a moment before.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/auth/me")).StatusCode);
    }

    [Fact]
    public async Task SignInRefusesWrongPasswordsBlockedAccountsAndExpiredCodes()
    {
        var (user, _) = await TestUsers.CreateAsync(factory);
        var client = factory.CreateClient();
        // An unknown email and a wrong password both give 401, so the two cases cannot be told
        // apart by status.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Login(client, NewEmail(), "Passw0rd!")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Login(client, user.Email, "wrong")).StatusCode);

        // A right code 61 seconds old.
        await Db(db => db.Users.Where(u => u.Id == user.Id).ExecuteUpdateAsync(s => s.SetProperty(u => u.IsEmailAuth, true)
            .SetProperty(u => u.OtpCode, "123456").SetProperty(u => u.TempToken, "temp")
            .SetProperty(u => u.OtpGeneratedTimestamp, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 61)));
        // Expiry is checked through the reply's message text, not only through the status.
        var expired = await Json(await Login(client, user.Email, "Passw0rd!", "123456", "temp"));
        Assert.Equal("OTP code has been expired!", (string)expired["message"]!);

        // A Blocked account gives 403 even with the right password.
        await Db(db => db.Users.Where(u => u.Id == user.Id).ExecuteUpdateAsync(s => s.SetProperty(u => u.Status, UserStatus.Blocked)));
        Assert.Equal(HttpStatusCode.Forbidden, (await Login(client, user.Email, "Passw0rd!")).StatusCode);
    }

    [Fact]
    public async Task SubUserSignInFollowsTheOwnersStatus()
    {
        var (owner, _) = await TestUsers.CreateAsync(factory);
        var sub = await Db(async db =>
        {
            // The sub-user gets a BCrypt hash of Sub#1 so it can sign in for itself. Its own
            // Status stays Active throughout.
            var u = new User { Email = NewEmail(), ParentId = owner.Id, UserRoleId = 2, Status = UserStatus.Active, Password = BCrypt.Net.BCrypt.HashPassword("Sub#1"), CreatedAt = DateTime.UtcNow };
            db.Users.Add(u);
            await db.SaveChangesAsync();
            return u;
        });
        var client = factory.CreateClient();
        Assert.Equal(HttpStatusCode.OK, (await Login(client, sub.Email, "Sub#1")).StatusCode);
        // Only the owner is suspended, yet the sub-user's next sign-in gives 403.
        await Db(db => db.Users.Where(u => u.Id == owner.Id).ExecuteUpdateAsync(s => s.SetProperty(u => u.Status, UserStatus.Suspended)));
        Assert.Equal(HttpStatusCode.Forbidden, (await Login(client, sub.Email, "Sub#1")).StatusCode);
    }

    // ---- helpers ----

    private static string NewEmail() => $"{Guid.NewGuid():N}@example.com";

    /// <summary>
    /// otpCode and token default to empty strings, which makes this the first step of sign-in.
    /// Passing both makes it the code step.
    /// </summary>
    private static Task<HttpResponseMessage> Login(HttpClient client, string email, string password, string otpCode = "", string token = "")
        => client.PostAsJsonAsync("/api/auth/login", new { email, password, otpCode, token });

    /// <summary>
    /// JObject.Parse needs the reply body to be a JSON object. A JSON array or an empty body
    /// throws.
    /// </summary>
    private static async Task<JObject> Json(HttpResponseMessage response) => JObject.Parse(await response.Content.ReadAsStringAsync());

    /// <summary>
    /// Each call opens a new DI scope, so every query gets its own DatabaseContext and sees rows
    /// the app has already saved. The scope is disposed only after the awaited query ends.
    /// </summary>
    private async Task<T> Db<T>(Func<DatabaseContext, Task<T>> query)
    {
        using var scope = factory.Services.CreateScope();
        return await query(scope.ServiceProvider.GetRequiredService<DatabaseContext>());
    }

    /// <summary>
    /// The null-forgiving operator hides a missing code, and SingleAsync throws if no user has this
    /// id.
    /// </summary>
    private async Task<string> OtpCodeOf(int userId) => (await Db(db => db.Users.SingleAsync(u => u.Id == userId))).OtpCode!;

    /// <summary>
    /// Each call makes a new client, so setting the Authorization header never changes a client
    /// another step is using.
    /// </summary>
    private HttpClient Bearer(string token)
    {
        var client = factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    // A client carrying the token of the link in the newest mail to this address (verification,
    // reset, invitation), as the user follows it.
    private async Task<HttpClient> LinkClient(string email) =>
        Bearer(Regex.Match((await TestMail.WaitForAsync(email))!, "token=([^\"&]+)").Groups[1].Value);
}
