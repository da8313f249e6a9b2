/*
 * Runs the video expiration worker against real storage and the database: it checks that an
 * expired video object is deleted and the document's video columns are reset. A second test checks
 * that the test-mail endpoint writes a mail that TestMail finds.
 */
using System.Net;
using e_signature_dotnet.src.Services.GoogleCloudStorage;
using Microsoft.Extensions.DependencyInjection;

namespace e_signature_dotnet.Tests;

[Collection("app")]
public class VideoExpirationTests(AppFactory factory)
{
    [Fact]
    public async Task ExpiredVideoIsDeletedAndClearedAtThePass()
    {
        var (user, _) = await TestUsers.CreateAsync(factory);
        using var scope = factory.Services.CreateScope();
        var storage = scope.ServiceProvider.GetRequiredService<IGoogleCloudStorageService>();
        var db = scope.ServiceProvider.GetRequiredService<e_signature_dotnet.Configurations.DataAccess.DatabaseContext>();
        // A unique object name keeps runs from touching each other's files.
        var name = $"videos/{Guid.NewGuid()}.webm";
        await storage.UploadBase64FileAsync(Convert.ToBase64String(new byte[] { 1, 2, 3 }), name);
        var organization = new e_signature_dotnet.Models.Organization { Name = "Org", UserId = user.Id };
        var document = new e_signature_dotnet.Models.Document
        {
            Title = "Expired video",
            Workspace = new e_signature_dotnet.Models.Workspace { Title = "WS", Organization = organization },
            AttachmentVideo = name,
            AttachmentVideoExpirationDate = DateTime.UtcNow.AddDays(-1)
        };
        db.Documents.Add(document);
        await db.SaveChangesAsync();

        // The worker is built from the app's root services, so the test controls exactly when it
        // starts and stops.
        var worker = ActivatorUtilities.CreateInstance<e_signature_dotnet.src.ServiceWorkers.VideoExpirationWorker>(factory.Services);
        await worker.StartAsync(CancellationToken.None);
        // Polls at most 50 times, 200 ms apart (about ten seconds), and stops early once the
        // document is cleared.
        for (var i = 0; i < 50 && await Cleared(document.Id) is false; i++) await Task.Delay(200);
        await worker.StopAsync(CancellationToken.None);

        Assert.True(await Cleared(document.Id));
        using var http = new HttpClient();
        // Once the object is deleted, a freshly signed URL for it answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(await storage.GetSignedUrlAsync(name))).StatusCode);
    }

    private async Task<bool> Cleared(int documentId)
    {
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<e_signature_dotnet.Configurations.DataAccess.DatabaseContext>();
        var document = await db.Documents.FindAsync(documentId);
        // Both the video name and its expiration date must be reset, not just one of them.
        return document!.AttachmentVideo == "" && document.AttachmentVideoExpirationDate == null;
    }
}

[Collection("app")]
public class TestMailTests(AppFactory factory)
{
    [Fact]
    public async Task TestMailLandsInTheStandIn()
    {
        var (_, client) = await TestUsers.CreateAsync(factory);
        var recipient = $"{Guid.NewGuid():N}@example.com";
        var response = await client.GetAsync($"/api/test?email={recipient}");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // WaitForAsync polls for up to ten seconds and returns null if no file for this address
        // appears.
        var mail = await TestMail.WaitForAsync(recipient);
        Assert.NotNull(mail);
        Assert.Contains("Testing", mail);
    }
}
