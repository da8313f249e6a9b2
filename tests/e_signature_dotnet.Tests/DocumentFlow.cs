/*
 * Base for the document tests on the shared AppFactory. SenderAsync comes first: it yields a
 * signed-in client and a selected workspace. PreparedAsync then uploads the sample PDF into that
 * workspace and assigns signers through the documents API. Signers act through SignerClient, with
 * Signature forms and query values from SigningLinkAsync. Results are read back from mail files,
 * from short-lived database scopes through Db, and from raw PDF page content.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using File = System.IO.File;
using iTextSharp.text.pdf;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using Newtonsoft.Json.Linq;

namespace e_signature_dotnet.Tests;

// What the document tests share: a sender with a workspace, a prepared document, signers' clients,
// and reading the mails and PDFs.
public abstract class DocumentFlow(AppFactory factory)
{
    /// <summary>
    /// The path climbs five folders from the test output directory into the app's wwwroot. Both
    /// files are read once and shared by every subclass.
    /// </summary>
    protected static readonly byte[] Pdf = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "../../../../../wwwroot/pdfTemplates/a4_certificate_template.pdf"));
    protected static readonly byte[] Png = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "../../../../../wwwroot/images/checked.png"));

    /// <summary>
    /// OverlayIds are sorted by id; SenderEmail is the creator's address as stored.
    /// </summary>
    public record Prepared(int Id, List<int> OverlayIds, string SenderEmail);

    /// <summary>
    /// The token is copied onto a SignerClient, so sender requests also carry the loopback remote
    /// address. The workspace link is marked selected, and a single SaveChanges fills in
    /// workspace.Id.
    /// </summary>
    protected async Task<(HttpClient, int)> SenderAsync()
    {
        var (user, tokenClient) = await TestUsers.CreateAsync(factory);
        var client = SignerClient();
        client.DefaultRequestHeaders.Authorization = tokenClient.DefaultRequestHeaders.Authorization;
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        var organization = new Organization { Name = "Acme", UserId = user.Id };
        var workspace = new Workspace { Title = "Main", Email = "main@acme.test", Organization = organization, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
        db.UserWorkspaces.Add(new UserWorkspace { UserId = user.Id, Workspace = workspace, IsSelected = true });
        await db.SaveChangesAsync();
        return (client, workspace.Id);
    }

    // Uploads a PDF (type 1: a template) and gives it one signature field per signer, sent to them
    // one by one.
    protected async Task<Prepared> PreparedAsync(HttpClient client, int workspaceId, string[] signers, int type = 0)
    {
        // The upload's status is not checked here; a failed upload surfaces as a missing document
        // in the next query.
        var upload = Upload(workspaceId, "contract.pdf");
        upload.Add(new StringContent($"{type}"), "Type");
        await client.PostAsync("/api/documents", upload);
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        // The newest document in the workspace is taken as the one just uploaded. Creator is
        // loaded for its email.
        var document = await db.Documents.Include(d => d.Files).Include(d => d.Creator).Where(d => d.WorkspaceId == workspaceId).OrderBy(d => d.Id).LastAsync();
        var file = document.Files.Single();
        // The sender is prepended with Indexing 0 and SenderOrReciver 0, and signers are numbered
        // from 1. Each signer's field is tied to them by Email and placed 60 points below the
        // previous one, starting at y 200.
        var body = new
        {
            DocumentId = document.Id,
            Assignees = signers.Select((s, i) => new { FirstName = $"Signer{i}", LastName = "Test", Email = s, Indexing = i + 1, SenderOrReciver = 1 })
                .Prepend(new { FirstName = "Me", LastName = "Sender", Email = document.Creator!.Email!, Indexing = 0, SenderOrReciver = 0 }),
            Files = new[] { new { file.Id, file.Title, file.Size, Overlays = signers.Select((s, i) => new { PageNo = 1, Email = s, OverlayType = 0, PositionX = 100, PositionY = 200 + 60 * i, Width = 120, Height = 40 }) } },
            whome = 2,
            SendingOption = 0,
            Type = type
        };
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/documents/{document.Id}", body)).StatusCode);
        // Overlay ids are read back after the PUT, since the request body carries none.
        var overlays = await db.Overlays.Where(o => o.FileId == file.Id).OrderBy(o => o.Id).Select(o => o.Id).ToListAsync();
        return new Prepared(document.Id, overlays, document.Creator.Email!);
    }

    // A browser: the endpoints read the caller's address from the connection.
    protected HttpClient SignerClient() => new(factory.Server.CreateHandler(c => c.Connection.RemoteIpAddress = IPAddress.Loopback)) { BaseAddress = factory.Server.BaseAddress };

    /// <summary>
    /// Files and WorkSpaceId are the field names the documents endpoint binds.
    /// </summary>
    protected static MultipartFormDataContent Upload(int workspaceId, string fileName) => new()
    {
        { new ByteArrayContent(Pdf), "Files", fileName },
        { new StringContent($"{workspaceId}"), "WorkSpaceId" }
    };

    /// <summary>
    /// The field is identified by OverlayId, the signer by Email, and the PNG is sent as
    /// SignatureImage.
    /// </summary>
    protected static MultipartFormDataContent Signature(int overlayId, string email) => new()
    {
        { new StringContent($"{overlayId}"), "OverlayId" },
        { new StringContent(email), "Email" },
        { new ByteArrayContent(Png), "SignatureImage", "signature.png" }
    };

    /// <summary>
    /// The N format gives 32 hex digits with no dashes, so every call yields a fresh address and
    /// mails from other tests never match it.
    /// </summary>
    protected static string NewEmail() => $"{Guid.NewGuid():N}@signers.test";

    protected static async Task<JObject> Json(HttpResponseMessage response) => JObject.Parse(await response.Content.ReadAsStringAsync());

    // The query of the signing link in the mail to this address, decoded as the signing page does.
    protected static async Task<Dictionary<string, string>> SigningLinkAsync(string email)
    {
        var html = (await MailAsync(email)).HtmlBody;
        // The first href containing documentId= is taken, and HtmlDecode turns &amp; back into &.
        // If nothing matches, the link is empty and the split in the next line throws.
        var link = WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match(html, "href=\"([^\"]*documentId=[^\"]*)\"").Groups[1].Value);
        return link.Split('?')[1].Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => WebUtility.UrlDecode(p[1]));
    }

    /// <summary>
    /// A null result from WaitForAsync makes GetBytes throw, so a mail that never came fails here.
    /// </summary>
    protected static async Task<MimeMessage> MailAsync(string email) =>
        MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes((await TestMail.WaitForAsync(email))!)));

    // Reads or changes rows straight in the database.
    protected async Task<T> Db<T>(Func<DatabaseContext, Task<T>> query)
    {
        // Each call gets a new scope, so the context sees current rows and is disposed once the
        // awaited query ends.
        using var scope = factory.Services.CreateScope();
        return await query(scope.ServiceProvider.GetRequiredService<DatabaseContext>());
    }

    protected static string PageText(byte[] pdf)
    {
        var reader = new PdfReader(pdf);
        // Raw content streams of pages 1 to N are joined, decoded as Latin1 byte for byte, so text
        // appears as it is written in the page operators.
        return string.Concat(Enumerable.Range(1, reader.NumberOfPages).Select(p => Encoding.Latin1.GetString(reader.GetPageContent(p))));
    }
}
