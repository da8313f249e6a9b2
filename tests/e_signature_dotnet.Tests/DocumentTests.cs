/*
 * Drives the document and template endpoints over HTTP on the shared AppFactory and checks the
 * results in the database. Setup comes from helpers inherited from DocumentFlow: the sending
 * client and its workspace, uploads, prepared documents and signer clients. The SingleAsync
 * lookups by WorkspaceId rely on each SenderAsync workspace holding only what the test itself
 * uploads. Prepared documents carry their overlay ids and sender email, and the update tests send
 * these back in PUT bodies to keep or rebind existing rows.
 */
using System.Net;
using System.Net.Http.Json;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace e_signature_dotnet.Tests;

// Upload, open and prepare a document; templates are not sent; signers act only on their own fields.
[Collection("app")]
public class DocumentTests(AppFactory factory) : DocumentFlow(factory)
{
    [Fact]
    public async Task UploadedDocumentOpens()
    {
        var (client, workspaceId) = await SenderAsync();
        var upload = await client.PostAsync("/api/documents", Upload(workspaceId, "contract.pdf"));
        Assert.Equal(HttpStatusCode.OK, upload.StatusCode);
        // SingleAsync by workspace finds the one document the upload created.
        var id = await Db(db => db.Documents.Where(d => d.WorkspaceId == workspaceId).Select(d => d.Id).SingleAsync());

        var opened = await Json(await client.GetAsync($"/api/documents/{id}"));
        // fileContent is a URL fetched with a plain HttpClient outside the app, and the bytes it
        // returns must equal Pdf.
        Assert.Equal(Pdf, await new HttpClient().GetByteArrayAsync((string)opened["data"]!["files"]![0]!["fileContent"]!));
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/get-my-document-overlays/{id}")).StatusCode);
    }

    [Fact]
    public async Task UploadRefusesOtherFilesAndUnknownWorkspaces()
    {
        var (client, workspaceId) = await SenderAsync();
        // A .txt name gives 400. A workspace id 1000 past the test's own gives 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/documents", Upload(workspaceId, "notes.txt"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("/api/documents", Upload(workspaceId + 1000, "contract.pdf"))).StatusCode);
    }

    [Fact]
    public async Task PreparedFieldsBelongToTheRecipientsOfTheirOwnDocument()
    {
        var (client, workspaceId) = await SenderAsync();
        var signer = NewEmail();
        // Two documents prepared for the same signer address each get their own Assignee row.
        var first = await PreparedAsync(client, workspaceId, [signer]);
        var second = await PreparedAsync(client, workspaceId, [signer]);

        // One scope serves both documents in the loop. Each overlay must point to the assignee of
        // its own document, never to the twin document's assignee.
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        foreach (var doc in new[] { first, second })
        {
            var assignee = await db.Assignees.SingleAsync(a => a.DocumentId == doc.Id);
            Assert.Equal(assignee.Id, (await db.Overlays.SingleAsync(o => o.File.DocumentId == doc.Id)).AssigneeId);
        }

        // A field given to another recipient is bound to that recipient.
        var other = NewEmail();
        var file = await Db(db => db.Files.SingleAsync(f => f.DocumentId == first.Id));
        var signerId = await Db(db => db.Assignees.Where(a => a.DocumentId == first.Id).Select(a => a.Id).SingleAsync());
        // The update repeats the sender, keeps the existing signer by id and adds a third
        // recipient with no id. The kept overlay, given by its id, is assigned to the new address
        // through Email.
        var moved = new
        {
            DocumentId = first.Id,
            Assignees = new object[]
            {
                new { FirstName = "Me", LastName = "Sender", Email = first.SenderEmail, Indexing = 0, SenderOrReciver = 0 },
                new { id = signerId, FirstName = "Signer0", LastName = "Test", Email = signer, Indexing = 1, SenderOrReciver = 1 },
                new { FirstName = "Signer1", LastName = "Test", Email = other, Indexing = 2, SenderOrReciver = 1 }
            },
            Files = new[] { new { file.Id, file.Title, file.Size, Overlays = new[] { new { id = first.OverlayIds[0], PageNo = 1, Email = other, OverlayType = 0, PositionX = 100, PositionY = 200, Width = 120, Height = 40 } } } },
            whome = 2,
            SendingOption = 0
        };
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/documents/{first.Id}", moved)).StatusCode);
        // The overlay now points to the Assignee row created for the new address. SingleAsync also
        // shows that address got exactly one row.
        Assert.Equal(await Db(db => db.Assignees.Where(a => a.Email == other).Select(a => (int?)a.Id).SingleAsync()), await Db(db => db.Overlays.Where(o => o.Id == first.OverlayIds[0]).Select(o => o.AssigneeId).SingleAsync()));

        // New files of an update are all added beside the ones kept.
        var otherId = await Db(db => db.Assignees.Where(a => a.Email == other).Select(a => a.Id).SingleAsync());
        // The with expression copies the body, gives the new recipient the id it now has, and adds
        // two files with Id 0. Their empty overlay arrays come from slicing the existing array to
        // length zero so the element type matches.
        var added = moved with { Assignees = [moved.Assignees[0], moved.Assignees[1], new { id = otherId, FirstName = "Signer1", LastName = "Test", Email = other, Indexing = 2, SenderOrReciver = 1 }], Files = [moved.Files[0], new { Id = 0, Title = "annex.pdf", Size = 1, Overlays = moved.Files[0].Overlays[..0] }, new { Id = 0, Title = "terms.pdf", Size = 1, Overlays = moved.Files[0].Overlays[..0] }] };
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/documents/{first.Id}", added)).StatusCode);
        // All three sorted titles are present, so the kept file stays and both new files are added
        // beside it.
        Assert.Equal(["annex.pdf", "contract.pdf", "terms.pdf"], await Db(db => db.Files.Where(f => f.DocumentId == first.Id).Select(f => f.Title!).OrderBy(t => t).ToListAsync()));
    }

    [Fact]
    public async Task RenamedTemplateRolesKeepTheirFields()
    {
        var (client, workspaceId) = await SenderAsync();
        var upload = Upload(workspaceId, "template.pdf");
        // Adding Type "1" to the upload makes the document a template.
        upload.Add(new StringContent("1"), "Type");
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/documents", upload)).StatusCode);
        var template = await Db(db => db.Documents.Include(d => d.Files).SingleAsync(d => d.WorkspaceId == workspaceId));
        var file = template.Files.Single();
        // Body builds a template update in which recipients and fields are matched by Label
        // instead of email. Null ids ask for new rows, and known ids update existing ones.
        object Body(int? assigneeId, int? overlayId, string label) => new
        {
            DocumentId = template.Id,
            Title = "Template",
            Assignees = new object[] { new { Label = "Me", Indexing = 0, SenderOrReciver = 0 }, new { id = assigneeId, Label = label, Indexing = 1, SenderOrReciver = 1 } },
            Files = new[] { new { file.Id, file.Title, file.Size, Overlays = new[] { new { id = overlayId, PageNo = 1, Label = label, OverlayType = 0, PositionX = 100, PositionY = 200, Width = 120, Height = 40 } } } },
            whome = 2,
            SendingOption = 1,
            Type = 1
        };
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/template/{template.Id}", Body(null, null, "Client"))).StatusCode);
        // The first save created one assignee and one overlay, and their ids go into the second
        // body.
        var assigneeId = await Db(db => db.Assignees.Where(a => a.DocumentId == template.Id).Select(a => a.Id).SingleAsync());
        var overlayId = await Db(db => db.Overlays.Where(o => o.FileId == file.Id).Select(o => o.Id).SingleAsync());

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/template/{template.Id}", Body(assigneeId, overlayId, "Customer"))).StatusCode);
        var overlay = await Db(db => db.Overlays.SingleAsync(o => o.FileId == file.Id));
        // Renaming the label to Customer keeps the same overlay row, bound to the same assignee.
        Assert.Equal((overlayId, "Customer", assigneeId), (overlay.Id, overlay.Label, overlay.AssigneeId));
    }

    [Fact]
    public async Task TemplatesCannotBeSent()
    {
        var (client, workspaceId) = await SenderAsync();
        // type: 1 prepares a template, not a document.
        var template = await PreparedAsync(client, workspaceId, [NewEmail()], type: 1);
        var notified = NewEmail();
        // A GetNotified recipient is added straight to the database so the test can check whether
        // any mail reaches it.
        await Db(db => { db.Assignees.Add(new Assignee { DocumentId = template.Id, Email = notified, FirstName = "Nora", Authorization = FileAuthorizationType.GetNotified, Indexing = 2 }); return db.SaveChangesAsync(); });
        // Finalizing a template gives 409, and WaitForAsync must then return null for the notified
        // address.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PutAsync($"/api/finalize-document/{template.Id}", null)).StatusCode);
        Assert.Null(await TestMail.WaitForAsync(notified));
    }

    [Fact]
    public async Task SignersActOnlyOnTheirOwnFieldsWhileTheDocumentIsOut()
    {
        var (client, workspaceId) = await SenderAsync();
        var signers = new[] { NewEmail(), NewEmail() };
        var doc = await PreparedAsync(client, workspaceId, signers);
        var signer = SignerClient();
        var submit = new { Email = signers[0] };
        // Before the sender finalizes, a signer's submit gives 409.
        Assert.Equal(HttpStatusCode.Conflict, (await signer.PutAsJsonAsync($"/api/find-documents/documents-finalize/{doc.Id}", submit)).StatusCode);

        await client.PutAsync($"/api/finalize-document/{doc.Id}", null);
        // The test waits for the first signer's link before acting as that signer.
        await SigningLinkAsync(signers[0]);
        // Finding the document with an address that is not on it gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await signer.PostAsJsonAsync("/api/find-documents", new { DToken = "t", DocumentId = doc.Id, Email = NewEmail() })).StatusCode);
        // Signing the second overlay id as the first signer gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await signer.PutAsync($"/api/find-documents/documents-sign/{doc.Id}", Signature(doc.OverlayIds[1], signers[0]))).StatusCode);
        // The first signer's own submit now succeeds.
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsJsonAsync($"/api/find-documents/documents-finalize/{doc.Id}", submit)).StatusCode);
        // After submitting, finding the document again as the same signer gives 409.
        Assert.Equal(HttpStatusCode.Conflict, (await signer.PostAsJsonAsync("/api/find-documents", new { DToken = "t", DocumentId = doc.Id, Email = signers[0] })).StatusCode);
    }
}
