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

// Upload, prepare and send a document; the signers open the mailed link, sign and submit until it
// is completed.
[Collection("app")]
public class DocumentTests(AppFactory factory) : DocumentFlow(factory)
{

    [Fact]
    public async Task UploadedDocumentIsListedAndOpens()
    {
        var (client, workspaceId) = await SenderAsync();
        var upload = await client.PostAsync("/api/documents", Upload(workspaceId, "contract.pdf"));
        Assert.Equal(HttpStatusCode.OK, upload.StatusCode);

        var list = await Json(await client.PostAsJsonAsync("/api/get-documents", new { }));
        var listed = list["data"]!["data"]![0]!;
        Assert.Equal("contract", (string)listed["documentTitle"]!);

        var opened = await Json(await client.GetAsync($"/api/documents/{listed["documentId"]}"));
        Assert.Equal(Pdf, await new HttpClient().GetByteArrayAsync((string)opened["data"]!["files"]![0]!["fileContent"]!));
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/get-my-document-overlays/{listed["documentId"]}")).StatusCode);
    }

    [Fact]
    public async Task UploadRefusesOtherFilesAndUnknownWorkspaces()
    {
        var (client, workspaceId) = await SenderAsync();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/documents", Upload(workspaceId, "notes.txt"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("/api/documents", Upload(workspaceId + 1000, "contract.pdf"))).StatusCode);
    }

    [Fact]
    public async Task PreparedFieldsBelongToTheRecipientsOfTheirOwnDocument()
    {
        var (client, workspaceId) = await SenderAsync();
        var signer = NewEmail();
        var first = await PreparedAsync(client, workspaceId, [signer]);
        var second = await PreparedAsync(client, workspaceId, [signer]);

        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        foreach (var doc in new[] { first, second })
        {
            var assignee = await db.Assignees.SingleAsync(a => a.DocumentId == doc.Id);
            Assert.Equal(assignee.Id, (await db.Overlays.SingleAsync(o => o.File.DocumentId == doc.Id)).AssigneeId);
        }
    }

    [Fact]
    public async Task SendingMailsTheSigningLinkAndTemplatesCannotBeSent()
    {
        var (client, workspaceId) = await SenderAsync();
        var signer = NewEmail();
        var doc = await PreparedAsync(client, workspaceId, [signer]);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync($"/api/finalize-document/{doc.Id}", null)).StatusCode);
        var link = await SigningLinkAsync(signer);
        Assert.Equal($"{doc.Id}", link["documentId"]);

        var template = await PreparedAsync(client, workspaceId, [NewEmail()], type: 1);
        Assert.Equal(HttpStatusCode.Conflict, (await client.PutAsync($"/api/finalize-document/{template.Id}", null)).StatusCode);
    }

    [Fact]
    public async Task SignersSignAndSubmitUntilTheStampedDocumentIsCompleted()
    {
        var (client, workspaceId) = await SenderAsync();
        var signers = new[] { NewEmail(), NewEmail() };
        var doc = await PreparedAsync(client, workspaceId, signers);
        await client.PutAsync($"/api/finalize-document/{doc.Id}", null);

        var signerClient = SignerClient();
        for (var i = 0; i < signers.Length; i++)
        {
            var link = await SigningLinkAsync(signers[i]);
            var open = new { DToken = link["dToken"], DocumentId = doc.Id, Email = link["email"] };
            Assert.Equal(HttpStatusCode.OK, (await signerClient.PostAsJsonAsync("/api/find-documents", open)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await signerClient.PutAsync($"/api/find-documents/documents-sign/{doc.Id}", Signature(doc.OverlayIds[i], signers[i]))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await signerClient.PutAsJsonAsync($"/api/find-documents/documents-finalize/{doc.Id}", new { Email = signers[i] })).StatusCode);
        }

        var final = await MailAsync(doc.SenderEmail);
        var document = (await Json(await client.GetAsync($"/api/documents/{doc.Id}")))["data"]!;
        Assert.Equal(4, (int)document["status"]!);
        var stamp = $"Doc ID: {document["slug"]}";
        using var attached = new MemoryStream();
        ((MimePart)final.Attachments.Single()).Content.DecodeTo(attached);
        Assert.Contains(stamp, PageText(attached.ToArray()));
        Assert.Contains(stamp, PageText(await new HttpClient().GetByteArrayAsync((string)document["files"]![0]!["signedFileContent"]!)));
    }

    [Fact]
    public async Task SignersActOnlyOnTheirOwnFieldsWhileTheDocumentIsOut()
    {
        var (client, workspaceId) = await SenderAsync();
        var signers = new[] { NewEmail(), NewEmail() };
        var doc = await PreparedAsync(client, workspaceId, signers);
        var signer = SignerClient();
        var submit = new { Email = signers[0] };
        Assert.Equal(HttpStatusCode.Conflict, (await signer.PutAsJsonAsync($"/api/find-documents/documents-finalize/{doc.Id}", submit)).StatusCode);

        await client.PutAsync($"/api/finalize-document/{doc.Id}", null);
        await SigningLinkAsync(signers[0]);
        Assert.Equal(HttpStatusCode.NotFound, (await signer.PostAsJsonAsync("/api/find-documents", new { DToken = "t", DocumentId = doc.Id, Email = NewEmail() })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await signer.PutAsync($"/api/find-documents/documents-sign/{doc.Id}", Signature(doc.OverlayIds[1], signers[0]))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsJsonAsync($"/api/find-documents/documents-finalize/{doc.Id}", submit)).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await signer.PostAsJsonAsync("/api/find-documents", new { DToken = "t", DocumentId = doc.Id, Email = signers[0] })).StatusCode);
    }
}
