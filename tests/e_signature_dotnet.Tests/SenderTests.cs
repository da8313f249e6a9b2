/*
 * Drives the e-signature web API over HTTP as a document sender and checks each outcome three
 * ways: in the JSON responses, in database rows read directly through Db, and in mail caught by
 * TestMail. The private helpers build a document in steps. UploadAsync creates it and returns its
 * id, AddFileAsync adds more PDFs, and PrepareAsync sets recipients, signature overlays and a
 * sending option. A test then calls finalize-document to send it. Every test starts from its own
 * sender made by SenderAsync, so tests share the "app" collection's factory but not each other's
 * documents. File URLs found in responses are fetched with a plain HttpClient, and the result is
 * compared by bytes or by PDF page count.
 */
using System.Net;
using System.Net.Http.Json;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using iTextSharp.text.pdf;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using Newtonsoft.Json.Linq;

namespace e_signature_dotnet.Tests;

// The sender's own document jobs: files, lists, settings, fields, attachments, sending, trash,
// templates, downloads, audit trail and chats.
[Collection("app")]
public class SenderTests(AppFactory factory) : DocumentFlow(factory)
{
    /// <summary>
    /// Posts the multipart form from Upload with an extra Type field; the tests use 1 for templates
    /// and the default 0 for documents. The new id is taken as the highest document id in the
    /// workspace, so this relies on no other upload landing in that workspace in between.
    /// </summary>
    private async Task<int> UploadAsync(HttpClient client, int workspaceId, string fileName, int type = 0)
    {
        var upload = Upload(workspaceId, fileName);
        // Multipart fields are text, so the type goes in as its decimal string.
        upload.Add(new StringContent($"{type}"), "Type");
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/documents", upload)).StatusCode);
        // Read straight from the database, because only the status code of the upload response is
        // checked.
        return await Db(db => db.Documents.Where(d => d.WorkspaceId == workspaceId).MaxAsync(d => d.Id));
    }

    /// <summary>
    /// Adds one more PDF to an existing document through the same /api/file form that the file
    /// tests use, and asserts OK.
    /// </summary>
    private async Task AddFileAsync(HttpClient client, int documentId, string fileName) =>
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/file", new MultipartFormDataContent { { new ByteArrayContent(Pdf), "FileContents", fileName }, { new StringContent($"{documentId}"), "DocumentId" } })).StatusCode);

    // Recipients as (e-mail, authorization, signing order); each signer gets one signature field
    // on the first file, and the n-th file holds the fields of the signers from the n-th on.
    private async Task PrepareAsync(HttpClient client, int documentId, SendingOptions option, (string Email, FileAuthorizationType Auth, int Index)[] recipients, string? message = null)
    {
        // Ordered by Index so that position n in this list is the n-th file; the overlay Skip(n)
        // below depends on that order.
        var files = await Db(db => db.Files.Where(f => f.DocumentId == documentId).OrderBy(f => f.Index).ToListAsync());
        // The sender is always prepended as assignee 0 with SenderOrReciver 0, and each recipient
        // gets SenderOrReciver 1. Only Sign recipients get overlays, stacked 60 units apart.
        // Example with signers A (order 1) and B (order 2) on two files: file 0 gets A at y=200
        // and B at y=260, and file 1 skips A, so B sits at y=200 because i restarts at 0.
        var body = new
        {
            DocumentId = documentId,
            Assignees = recipients.Select(r => new { FirstName = "Signer", LastName = "Test", r.Email, Indexing = r.Index, SenderOrReciver = 1, Authorization = r.Auth })
                .Prepend(new { FirstName = "Me", LastName = "Sender", Email = "me@example.com", Indexing = 0, SenderOrReciver = 0, Authorization = FileAuthorizationType.Sign }),
            Files = files.Select((file, n) => new { file.Id, file.Title, file.Size, Overlays = recipients.Where(r => r.Auth == FileAuthorizationType.Sign).Skip(n).Select((r, i) => new { PageNo = 1, r.Email, OverlayType = 0, PositionX = 100, PositionY = 200 + 60 * i, Width = 120, Height = 40 }) }),
            whome = 2,
            SendingOption = option,
            EmailMessage = message
        };
        // A single PUT saves assignees, files, overlays and the sending option together; the test
        // fails here if the API rejects the body.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/documents/{documentId}", body)).StatusCode);
    }

    /// <summary>
    /// The JToken is cast to the URL string and fetched with a fresh HttpClient rather than the
    /// app's test client.
    /// </summary>
    private static async Task<byte[]> DownloadAsync(JToken url) => await new HttpClient().GetByteArrayAsync((string)url!);

    /// <summary>
    /// Page count through iTextSharp, so that generated PDFs can be compared without comparing
    /// their bytes.
    /// </summary>
    private static int Pages(byte[] pdf) => new PdfReader(pdf).NumberOfPages;

    // The newest mail to the address whose subject starts so, waiting for it like MailAsync.
    private static async Task<MimeMessage> MailAsync(string email, string subject)
    {
        // Raw captured mail text is turned into a MimeMessage through its UTF-8 bytes; the same
        // parser serves the wait predicate and the result.
        MimeMessage Parse(string m) => MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(m)));
        // Waits for a mail whose subject starts with the given prefix, then parses the returned
        // raw text a second time to hand back a full message.
        return Parse((await TestMail.WaitForAsync(email, m => Parse(m).Subject.StartsWith(subject)))!);
    }

    // ---- jobs ----

    [Fact]
    public async Task FilesAreAddedReplacedReorderedAndRemoved()
    {
        // A fresh sender and workspace, so the file lists below hold only this document's files.
        var (client, workspaceId) = await SenderAsync();
        var doc = await UploadAsync(client, workspaceId, "lease.pdf");
        var add = new MultipartFormDataContent
        {
            { new ByteArrayContent(Pdf), "FileContents", "annex.pdf" }, { new ByteArrayContent(Pdf), "FileContents", "schedule.pdf" },
            { new StringContent($"{doc}"), "DocumentId" }
        };
        // Two files posted in one form.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/file", add)).StatusCode);
        var files = await Db(db => db.Files.Where(f => f.DocumentId == doc).OrderBy(f => f.Index).ToListAsync());
        // The check pins the resulting order: the uploaded file stays first, and the two added
        // files come in reverse of their order in the form.
        Assert.Equal(["lease.pdf", "schedule.pdf", "annex.pdf"], files.Select(f => f.Title));

        // The replace form names its file part FileContent (singular) and always targets files[1],
        // which is schedule.pdf; a name ending in .pdf gets PDF bytes and anything else gets PNG
        // bytes.
        MultipartFormDataContent Replace(string name) => new()
        {
            { new ByteArrayContent(name.EndsWith(".pdf") ? Pdf : Png), "FileContent", name },
            { new StringContent($"{files[1].Id}"), "FileId" }, { new StringContent($"{doc}"), "DocumentId" }
        };
        // A PNG in place of a PDF file is refused with Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsync("/api/files/replace-file", Replace("scan.png"))).StatusCode);
        // A PDF replacement succeeds, and the returned file keeps position 1, the slot that
        // schedule.pdf held.
        var replaced = (await Json(await client.PostAsync("/api/files/replace-file", Replace("new.pdf"))))["data"]!;
        Assert.Equal(1, (int)replaced["index"]!);

        // Only annex and lease are given new indexes; the replaced file is left out because it is
        // deleted next.
        var order = new[] { new { FileId = files[2].Id, Index = 0 }, new { FileId = files[0].Id, Index = 1 } };
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/update-file-indexing", order)).StatusCode);
        // Deleted by the id from the replace response, not by files[1].Id.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/file?id={(int)replaced["id"]!}")).StatusCode);
        // Afterwards only annex (index 0) and lease (index 1) remain, in the new order.
        Assert.Equal(["annex.pdf", "lease.pdf"], await Db(db => db.Files.Where(f => f.DocumentId == doc).OrderBy(f => f.Index).Select(f => f.Title).ToListAsync()));
    }

    [Fact]
    public async Task DocumentsAndTemplatesAreListedFilteredSortedAndSearched()
    {
        // Starts with a new sender, so its workspace holds only the three uploads below.
        var (client, workspaceId) = await SenderAsync();
        await UploadAsync(client, workspaceId, "nda.pdf");
        await UploadAsync(client, workspaceId, "lease.pdf");
        // Type 1 makes offer.pdf a template; it shows up in get-templates below and not in the
        // document lists.
        await UploadAsync(client, workspaceId, "offer.pdf", type: 1);

        // Titles come back without the .pdf extension; sorting by name with Order 1 gives lease
        // before nda.
        var sorted = await Json(await client.PostAsJsonAsync("/api/get-documents", new { SortBy = "name", Order = 1 }));
        Assert.Equal(["lease", "nda"], sorted["data"]!["data"]!.Select(d => (string)d["documentTitle"]!));
        // The name filter matches a part of the title: "nd" finds nda.
        var filtered = await Json(await client.PostAsJsonAsync("/api/get-documents", new { FilterBy = "name", Name = "nd" }));
        Assert.Equal("nda", (string)filtered["data"]!["data"]!.Single()["documentTitle"]!);
        // A filter that matches nothing returns NotFound rather than an empty list.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/get-documents", new { FilterBy = "name", Name = "none" })).StatusCode);

        // Upper-case "OFF" still finds "offer", so template name filtering ignores case.
        var templates = await Json(await client.PostAsJsonAsync("/api/get-templates", new { FilterBy = "name", Name = "OFF" }));
        Assert.Equal("offer", (string)templates["data"]!["documents"]!.Single()["documentTitle"]!);
        // Local date format: three-letter month, two-digit day and four-digit year, for example
        // "Jan 02, 2020".
        Assert.Matches(@"^\w{3} \d{2}, \d{4}$", (string)templates["data"]!["documents"]!.Single()["creator_date_local_format"]!);
        // Created and modified show their own dates, and modified by names the last updater.
        var (editor, _) = await TestUsers.CreateAsync(factory);
        // Id of the template, needed to change its row directly below.
        var offer = (int)templates["data"]!["documents"]!.Single()["documentId"]!;
        // Sets the last updater and update time straight in the database, bypassing the API, so
        // the listing has a known editor and date to report.
        await Db(db => db.Documents.Where(d => d.Id == offer).ExecuteUpdateAsync(s => s.SetProperty(d => d.UpdatedById, editor.Id).SetProperty(d => d.UpdatedAd, new DateTime(2020, 1, 2, 12, 0, 0, DateTimeKind.Utc))));
        var edited = (await Json(await client.PostAsJsonAsync("/api/get-templates", new { FilterBy = "name", Name = "OFF" })))["data"]!["documents"]!.Single();
        // 2 January 2020 at 12:00 UTC comes back as "Jan 02, 2020", together with the editor's
        // e-mail.
        Assert.Equal((editor.Email, "Jan 02, 2020"), ((string)edited["modifiedByEmail"]!, (string)edited["modified_date_local_format"]!));
        // The two created-date fields carry the same text.
        Assert.Equal((string)edited["creator_date_local_format"]!, (string)edited["created_date_local_format"]!);

        // Search is scoped by organization, so the workspace's organization id is looked up first.
        var organizationId = await Db(db => db.Workspaces.Where(w => w.Id == workspaceId).Select(w => w.OrganizationId).SingleAsync());
        // Matching ignores case, since "LEA" finds lease. The result is a list of groups, hence
        // Single() on the group and then on the document.
        var found = await Json(await client.GetAsync($"/api/search-document?organizationId={organizationId}&query=LEA"));
        Assert.Equal("lease", (string)found["data"]!.Single().Single()["title"]!);
        // The documents of one workspace come as one group.
        var both = await Json(await client.GetAsync($"/api/search-document?organizationId={organizationId}&query=a"));
        // "a" matches lease and nda but not offer. Order() makes the check independent of the
        // order in which results are returned.
        Assert.Equal(["lease", "nda"], both["data"]!.Single().Select(d => (string)d["title"]!).Order());
    }

    [Fact]
    public async Task SettingsUpdateAndRenameChangeTheDocument()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var doc = await UploadAsync(client, workspaceId, "lease.pdf");
        // Settings are fetched by document id, but updated below by the settings' own id.
        var settingsId = (int)(await Json(await client.GetAsync($"/api/document-settings/{doc}")))["data"]!["id"]!;
        // The number 2 for expireAfter is stored as ExpiryDayInterval.FourteenDays, as the check
        // below expects.
        var update = new { DocName = "Lease 2026", expireAfter = 2, ReminderInterval = 1, documentShare = true };
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/update-settings/{settingsId}", update)).StatusCode);
        // A settings id far beyond the real one gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync($"/api/update-settings/{settingsId + 100000}", update)).StatusCode);
        // Include loads the document, because DocName changes the document's title rather than a
        // settings column.
        var settings = await Db(db => db.DocumentSettings.Include(s => s.Document).SingleAsync(s => s.Id == settingsId));
        Assert.Equal(("Lease 2026", ExpiryDayInterval.FourteenDays, true), (settings.Document.Title, settings.expireAfter, settings.DocumentShare));

        // An empty name is refused with Conflict and leaves the title unchanged.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PutAsJsonAsync($"/api/rename-document/{doc}", new { Name = "" })).StatusCode);
        // A valid rename succeeds.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/rename-document/{doc}", new { Name = "Lease final" })).StatusCode);
        // The new title is read back from the document row.
        Assert.Equal("Lease final", await Db(db => db.Documents.Where(d => d.Id == doc).Select(d => d.Title).SingleAsync()));
    }

    [Fact]
    public async Task FieldsAreCreatedEditedListedAndDeleted()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var doc = await UploadAsync(client, workspaceId, "lease.pdf");
        // An upload has exactly one file, so SingleAsync finds it.
        var fileId = await Db(db => db.Files.Where(f => f.DocumentId == doc).Select(f => f.Id).SingleAsync());
        // One text overlay and one date overlay are created on page 1 of that file.
        foreach (var type in new[] { OverlayTypes.IsText, OverlayTypes.IsDate })
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/overlays", new { PositionX = 100, PositionY = 150, Height = 40, Width = 120, PageNo = 1, OverlayType = type, FileId = fileId })).StatusCode);
        // Ordered by id, so ids[0] is the text overlay and ids[1] is the date overlay.
        var ids = await Db(db => db.Overlays.Where(o => o.FileId == fileId).OrderBy(o => o.Id).Select(o => o.Id).ToListAsync());

        var edit = new { Id = ids[0], FileId = fileId, PositionX = 180, PositionY = 150, Height = 40, Width = 200, PageNo = 1, OverlayType = OverlayTypes.IsText, OverlayText = "Full name" };
        // A successful edit answers NoContent rather than OK.
        Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsJsonAsync($"/api/overlays?id={ids[0]}", edit)).StatusCode);
        // The same body, whose Id is ids[0], sent with ids[1] in the query is refused with
        // BadRequest, so the query id and the body id must agree.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync($"/api/overlays?id={ids[1]}", edit)).StatusCode);
        // Only overlays that hold text are listed; the date overlay contributes nothing.
        Assert.Equal(["Full name"], await client.GetFromJsonAsync<string[]>($"/api/overlays-text-by-file-id?fileId={fileId}"));

        // The delete response carries a message field that is checked next.
        var deleted = await client.DeleteAsync($"/api/overlay?id={ids[1]}");
        Assert.Equal("Overlay deleted successfully", (string)(await Json(deleted))["message"]!);
        // Deleting the same overlay again gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/overlay?id={ids[1]}")).StatusCode);
    }

    [Fact]
    public async Task SenderFillsOwnSignatureTextCheckboxAndDateFields()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var doc = await UploadAsync(client, workspaceId, "lease.pdf");
        // An upload has exactly one file, so SingleAsync finds it.
        var fileId = await Db(db => db.Files.Where(f => f.DocumentId == doc).Select(f => f.Id).SingleAsync());
        // Responses are not checked here; the ids read next show what was created.
        foreach (var type in new[] { OverlayTypes.IsSignature, OverlayTypes.IsText, OverlayTypes.IsChecked, OverlayTypes.IsDate })
            await client.PostAsJsonAsync("/api/overlays", new { PositionX = 100, PositionY = 150, Height = 40, Width = 120, PageNo = 1, OverlayType = type, FileId = fileId });
        // Ordered by id, so the list runs signature, text, checkbox, date, in the order the
        // overlays were created.
        var ids = await Db(db => db.Overlays.Where(o => o.FileId == fileId).OrderBy(o => o.Id).Select(o => o.Id).ToListAsync());

        var signature = new MultipartFormDataContent
        {
            { new StringContent($"{ids[0]}"), "OverlayId" }, { new StringContent($"{doc}"), "DocumentId" }, { new ByteArrayContent(Png), "Signature", "sign.png" }
        };
        // A second, unrelated sender.
        var (stranger, _) = await SenderAsync();
        // Writing text into someone else's document is refused with Forbidden.
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.PutAsJsonAsync("/api/overlay-text", new { id = ids[1], text = "Not mine", DocumentId = doc })).StatusCode);
        // The signature image goes up as multipart form data, and the response returns a URL whose
        // bytes must equal the PNG that was sent.
        var image = (await Json(await client.PutAsync("/api/overlay-signature", signature)))["data"]!["image"]!;
        Assert.Equal(Png, await DownloadAsync(image));
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/overlay-text", new { id = ids[1], text = "Test User", DocumentId = doc })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/overlay-isChecked", new { id = ids[2], isChecked = true, DocumentId = doc })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/overlay-Date", new { id = ids[3], Date = "2026-12-20", DocumentId = doc })).StatusCode);
        // Overlay id 0 gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync("/api/overlay-text", new { id = 0, text = "x", DocumentId = doc })).StatusCode);
        // A text for a document that does not exist fails as a whole and says why.
        var failed = await client.PutAsJsonAsync("/api/overlay-text", new { id = ids[1], text = "x", DocumentId = 0 });
        // This is read from the JSON statusCode field, not from the HTTP status.
        Assert.Equal(500, (int)(await Json(failed))["statusCode"]!);

        var overlays = await Db(db => db.Overlays.Where(o => o.FileId == fileId).OrderBy(o => o.Id).ToListAsync());
        // The signature overlay now points at a stored signature.
        Assert.NotNull(overlays[0].SignatureId);
        // The date string "2026-12-20" is stored as midnight of that day.
        Assert.Equal(("Test User", true, new DateTime(2026, 12, 20)), (overlays[1].OverlayText, overlays[2].IsChecked, overlays[3].OverlayDate));
    }

    [Fact]
    public async Task AttachmentsAreAddedListedFetchedAndDeleted()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var doc = await UploadAsync(client, workspaceId, "lease.pdf");
        // Builds an attachment form whose Name field repeats the file name, always for this
        // document.
        MultipartFormDataContent Attachment(byte[] content, string name) => new()
        {
            { new ByteArrayContent(content), "Attachment", name }, { new StringContent(name), "Name" }, { new StringContent($"{doc}"), "DocumentId" }
        };
        // An empty attachment body is refused with Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsync("/api/document-attachment", Attachment([], "empty.pdf"))).StatusCode);
        // Responses for these two are not checked; the listing below shows both were stored.
        await client.PostAsync("/api/document-attachment", Attachment(Pdf, "annex.pdf"));
        await client.PostAsync("/api/document-attachment", Attachment(Png, "photo.png"));

        // Lists the attachments stored on this document.
        var listed = (await Json(await client.GetAsync($"/api/document-attachments/{doc}")))["data"]!;
        // Order() because the listing order is not part of the check.
        Assert.Equal(["annex.pdf", "photo.png"], listed.Select(a => (string)a["name"]!).Order());
        var photo = listed.Single(a => (string)a["name"]! == "photo.png");
        // Fetching an attachment by id returns a URL that serves the same PNG bytes.
        Assert.Equal(Png, await DownloadAsync((await Json(await client.GetAsync($"/api/get-attachment-by-Id/{photo["id"]}")))["data"]!));
        // Fetching the attachment also writes a Downloaded entry into the document's history.
        Assert.True(await Db(db => db.DocumentHistories.AnyAsync(h => h.DocumentId == doc && h.status == DocumentHistoryStatus.Downloaded)));

        // Deletes each listed attachment and expects OK every time.
        foreach (var attachment in listed)
            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/document-attachment/{attachment["id"]}")).StatusCode);
        // With no attachments left, the list endpoint answers NotFound rather than returning an
        // empty array.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/document-attachments/{doc}")).StatusCode);
    }

    [Fact]
    public async Task AttachedAndRecordedVideosAreAddedAndRemoved()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var doc = await UploadAsync(client, workspaceId, "lease.pdf");
        // A four-byte body is enough here; it is sent under the video/webm content type.
        byte[] webm = [26, 69, 223, 163];
        // A new content object per request, since each form owns and disposes its parts.
        ByteArrayContent Video()
        {
            var video = new ByteArrayContent(webm);
            // The content type is set on the part itself as well as in the Type field.
            video.Headers.ContentType = new("video/webm");
            return video;
        }
        // The attach form has no document id field; the document goes in the URL.
        MultipartFormDataContent Attach() => new() { { Video(), "AttachmentVideo", "intro.webm" }, { new StringContent("video/webm"), "Type" } };
        // Document 0 in the URL gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsync("/api/add-attachment-video/0", Attach())).StatusCode);
        // The response data is a URL that serves the same bytes.
        Assert.Equal(webm, await DownloadAsync((await Json(await client.PutAsync($"/api/add-attachment-video/{doc}", Attach())))["data"]!));
        // The recorded-video form names the document Id, not DocumentId.
        var record = new MultipartFormDataContent { { Video(), "RecordedVideo", "take.webm" }, { new StringContent("Take 1"), "RecordingName" }, { new StringContent($"{doc}"), "Id" } };
        // The recorded video is stored under the name given in RecordingName.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync("/api/upload-recorded-video", record)).StatusCode);

        var stored = await Db(db => db.Documents.SingleAsync(d => d.Id == doc));
        // Attaching a video sets an expiration date on the document.
        Assert.NotNull(stored.AttachmentVideoExpirationDate);
        Assert.Equal("Take 1", stored.RecordingName);

        // The sender's and the signer's views sign both videos for as long as URLs may last.
        var signerEmail = NewEmail();
        // One signer with OneByOne, so finalizing sends the signing link to that signer.
        await PrepareAsync(client, doc, SendingOptions.OneByOne, [(signerEmail, FileAuthorizationType.Sign, 1)]);
        // Finalizing sends the document, which lets the signer's view be opened below.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync($"/api/finalize-document/{doc}", null)).StatusCode);
        // The sender's document view returns a URL for the attached video.
        Assert.Equal(webm, await DownloadAsync((await Json(await client.GetAsync($"/api/documents/{doc}")))["data"]!["attachmentVideo"]!));
        var link = await SigningLinkAsync(signerEmail);
        // The signer opens the document with the dToken from the signing mail.
        var view = (await Json(await SignerClient().PostAsJsonAsync("/api/find-documents", new { DToken = link["dToken"], DocumentId = doc, Email = signerEmail })))["data"]!;
        Assert.Equal(webm, await DownloadAsync(view["attachmentVideo"]!));
        // The signer's view also returns a URL for the recorded video.
        Assert.Equal(webm, await DownloadAsync(view["attachmentRecordedVideo"]!));

        // The attached video is removed with DELETE, the recorded one with GET.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/remove-attachment-video/{doc}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/remove-recorded-video/{doc}")).StatusCode);
        stored = await Db(db => db.Documents.SingleAsync(d => d.Id == doc));
        // After removal the attached video field is an empty string, while the recorded video
        // field is null.
        Assert.Equal("", stored.AttachmentVideo);
        Assert.Null(stored.AttachmentRecordedVideo);
    }

    [Fact]
    public async Task EachSendingOptionMailsItsFirstRecipientsAndTheCopyNamesTheSender()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var sent = new Dictionary<SendingOptions, string[]>();
        foreach (var option in new[] { SendingOptions.OneByOne, SendingOptions.Simultaneous, SendingOptions.Custom })
        {
            // One document per option, named after the option so its mail can be recognised.
            var doc = await UploadAsync(client, workspaceId, $"{option}.pdf");
            string[] to = [NewEmail(), NewEmail(), NewEmail()];
            // Custom puts the third recipient at signing order 2, beside the second, while the
            // other options use 3. Under OneByOne, to[2] at order 3 waits behind to[1] at order 2.
            var secondIndex = option == SendingOptions.Custom ? 2 : 3;
            // to[0] only gets the initiated copy and has no field. The message holds the
            // {{authUserName}} placeholder, which the copy mail shows as the sender's name.
            await PrepareAsync(client, doc, option, [(to[0], FileAuthorizationType.ReceiveInitiatedCopy, 1), (to[1], FileAuthorizationType.Sign, 2), (to[2], FileAuthorizationType.Sign, secondIndex)], "Sent by {{authUserName}}");
            Assert.Equal(HttpStatusCode.OK, (await client.PutAsync($"/api/finalize-document/{doc}", null)).StatusCode);
            sent[option] = to;
        }

        // Each option's copy mail and first signing link are checked in turn.
        foreach (var (option, to) in sent)
        {
            // The copy goes to to[0] at order 1.
            var copy = await MailAsync(to[0]);
            Assert.Contains("Sent by Test User", copy.HtmlBody);
            // The copy carries the single file as an attachment named after the upload.
            Assert.Equal($"{option}.pdf", copy.Attachments.Single().ContentDisposition.FileName);
            // For every option, the signer at order 2 gets a link whose email field is their own
            // address.
            Assert.Equal($"{sent[option][1]}", (await SigningLinkAsync(to[1]))["email"]);
        }
        // These waits pass only if to[2] was mailed at once under Simultaneous and Custom.
        await SigningLinkAsync(sent[SendingOptions.Simultaneous][2]);
        await SigningLinkAsync(sent[SendingOptions.Custom][2]);
        // Under OneByOne the third recipient has not been reached, so their status is still null;
        // SingleAsync needs the address to be on exactly one assignee.
        Assert.Null(await Db(db => db.Assignees.Where(a => a.Email == sent[SendingOptions.OneByOne][2]).Select(a => a.Status).SingleAsync()));
    }

    [Fact]
    public async Task ResendRemindsTheWaitingSignerAndTemplatesCannotBeResent()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var signer = NewEmail();
        // PreparedAsync returns a document that already has a signer; its Id, OverlayIds and
        // SenderEmail are used in these tests.
        var doc = await PreparedAsync(client, workspaceId, [signer]);
        await client.PutAsync($"/api/finalize-document/{doc.Id}", null);
        // The first signing mail is awaited first, so the reminder looked up next is a separate
        // message.
        await SigningLinkAsync(signer);

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync($"/api/resend-document/{doc.Id}", null)).StatusCode);
        // The reminder subject quotes the document title "contract" in typographic quotation
        // marks.
        Assert.Equal("Reminder Document for Signature: “contract”", (await MailAsync(signer, "Reminder")).Subject);

        // A template uploaded into the same workspace.
        var template = await UploadAsync(client, workspaceId, "offer.pdf", type: 1);
        // A template cannot be resent; the call answers Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PutAsync($"/api/resend-document/{template}", null)).StatusCode);
    }

    [Fact]
    public async Task CancelledDocumentsKeepASnapshotAndCanBeReActivated()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var signer = NewEmail();
        var doc = await PreparedAsync(client, workspaceId, [signer]);
        // The document is sent before the cancel and re-activate steps below.
        await client.PutAsync($"/api/finalize-document/{doc.Id}", null);
        // The signing mail is awaited, so the document has gone out.
        await SigningLinkAsync(signer);

        // A document that is not cancelled cannot be re-activated, so this answers Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PutAsJsonAsync($"/api/re-activate-document/{doc.Id}", new { Reason = "x", DocId = doc.Id })).StatusCode);
        // HttpRequestMessage is needed because HttpClient.DeleteAsync has no overload that sends a
        // body.
        var cancel = new HttpRequestMessage(HttpMethod.Delete, $"/api/cancel-document/{doc.Id}") { Content = JsonContent.Create(new { Message = "Wrong terms" }) };
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(cancel)).StatusCode);
        // Cancelling records exactly one Cancelled history entry, which holds the message as its
        // reason.
        var history = await Db(db => db.DocumentHistories.SingleAsync(h => h.DocumentId == doc.Id && h.status == DocumentHistoryStatus.Cancelled));
        Assert.Equal("Wrong terms", history.reason);
        // The audit-trail PDF for the cancel entry is a snapshot with as many pages as the
        // uploaded PDF.
        Assert.Equal(Pages(Pdf), Pages(await DownloadAsync((await Json(await client.GetAsync($"/api/audit-trail-pdf?trialId={history.Id}")))["data"]!)));
        // Cancelling clears the signer's status back to null.
        Assert.Null(await Db(db => db.Assignees.Where(a => a.DocumentId == doc.Id).Select(a => a.Status).SingleAsync()));

        // Re-activating with a reason succeeds now that the document is cancelled.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/re-activate-document/{doc.Id}", new { Reason = "Fixed", DocId = doc.Id })).StatusCode);
        // Re-activation puts the document back to Draft.
        Assert.Equal(DocumentStatus.Draft, await Db(db => db.Documents.Where(d => d.Id == doc.Id).Select(d => d.Status).SingleAsync()));
    }

    [Fact]
    public async Task ManualCompletionStoresTheUploadedPdfAndMailsIt()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var signer = NewEmail();
        var doc = await PreparedAsync(client, workspaceId, [signer]);
        // The document is sent before it is completed by hand.
        await client.PutAsync($"/api/finalize-document/{doc.Id}", null);
        // The signing mail is awaited, so the document has gone out.
        await SigningLinkAsync(signer);

        // A new form per call, since a sent form's content is disposed. This one has an id and a
        // reason but no file.
        MultipartFormDataContent Form() => new() { { new StringContent($"{doc.Id}"), "Id" }, { new StringContent("Signed on paper"), "Reason" } };
        // Without a File part the manual completion is refused with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("/api/mannual-finalize-document", Form())).StatusCode);
        var form = Form();
        form.Add(new ByteArrayContent(Pdf), "File", "paper.pdf");
        // With the PDF added, manual completion succeeds.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync("/api/mannual-finalize-document", form)).StatusCode);

        Assert.Equal(DocumentStatus.ManualCompleted, await Db(db => db.Documents.Where(d => d.Id == doc.Id).Select(d => d.Status).SingleAsync()));
        // The completion mail names its attachment after the document title, not after the
        // uploaded paper.pdf.
        Assert.Equal("contract.pdf", (await MailAsync(signer, "Completed Document")).Attachments.Single().ContentDisposition.FileName);
        var download = (await Json(await client.GetAsync($"/api/download-document/{doc.Id}")))["data"]![0]!;
        // The download serves the uploaded PDF byte for byte.
        Assert.Equal(Pdf, await DownloadAsync(download));
    }

    [Fact]
    public async Task TrashListsRecoversAndDeletesSentDocumentsForGood()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var signer = NewEmail();
        // Sent is prepared and finalized, draft is never sent, and single is trashed on its own.
        var sent = await PreparedAsync(client, workspaceId, [signer]);
        await client.PutAsync($"/api/finalize-document/{sent.Id}", null);
        await SigningLinkAsync(signer);
        var draft = await UploadAsync(client, workspaceId, "draft.pdf");
        var single = await UploadAsync(client, workspaceId, "single.pdf");

        // Deletes one document through the single-delete endpoint.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/document?id={single}")).StatusCode);
        // A document already deleted gives NotFound on a second delete.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/document?id={single}")).StatusCode);
        // IgnoreQueryFilters is needed to see the soft-deleted row at all; the deleter is the
        // creator, and the deletion time lies within the last five minutes.
        Assert.True(await Db(db => db.Documents.IgnoreQueryFilters().AnyAsync(d => d.Id == single && d.DeletedById == d.CreatorId && d.DeletionDateTime > DateTime.UtcNow.AddMinutes(-5))));
        // Bulk delete takes the reason in the query string and the ids as a JSON array in the
        // body.
        var many = new HttpRequestMessage(HttpMethod.Delete, "/api/documents?reason=Old") { Content = JsonContent.Create(new[] { sent.Id, draft }) };
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(many)).StatusCode);

        // All three deleted documents show up in the trash.
        var trash = await Json(await client.PostAsJsonAsync("/api/Trash", new { SortBy = "deletedby", Order = 1 }));
        Assert.Equal(3, (int)trash["data"]!["totalCount"]!);
        // Recovers only single.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/recover-trash", new[] { single })).StatusCode);
        // A document no longer in the trash gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/recover-trash", new[] { single })).StatusCode);

        // HttpRequestMessage again, so the ids can travel in the DELETE body.
        var purge = new HttpRequestMessage(HttpMethod.Delete, "/api/permanent-delete-trash") { Content = JsonContent.Create(new[] { sent.Id, draft }) };
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(purge)).StatusCode);
        // Even with filters ignored only single is left, so permanent deletion removes the rows
        // instead of marking them.
        Assert.Equal([single], await Db(db => db.Documents.IgnoreQueryFilters().Where(d => d.WorkspaceId == workspaceId).Select(d => d.Id).ToListAsync()));
    }

    [Fact]
    public async Task SavedTemplatesCopyTheSettingsAndBindFieldsToTheirContacts()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var doc = await UploadAsync(client, workspaceId, "deal.pdf");
        await AddFileAsync(client, doc, "terms.pdf");
        // With two files and two signers, deal.pdf gets both signers' fields and terms.pdf only
        // the second signer's, following PrepareAsync's Skip rule.
        await PrepareAsync(client, doc, SendingOptions.Simultaneous, [(NewEmail(), FileAuthorizationType.Sign, 1), (NewEmail(), FileAuthorizationType.Sign, 2)]);

        // The response data is the new template's id.
        var saved = await Json(await client.PostAsync($"/api/save-as-template?id={doc}", null));
        // Document id 0 gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("/api/save-as-template?id=0", null)).StatusCode);
        var template = (int)saved["data"]!;
        // The original and the template each hold one settings row.
        Assert.Equal(2, await Db(db => db.DocumentSettings.CountAsync(s => s.DocumentId == doc || s.DocumentId == template)));
        // Overlays are loaded with their assignee and file so labels and titles can be compared.
        var fields = await Db(db => db.Overlays.Include(o => o.Assignee).Include(o => o.File).Where(o => o.File!.DocumentId == template).ToListAsync());
        // Each field of the template is labelled like the contact it is bound to.
        Assert.All(fields, f => Assert.Equal(f.Label, f.Assignee!.Label));
        // The field on terms.pdf belongs to the second signer, which becomes "Contact 2" with
        // Indexing 2.
        Assert.Equal(("Contact 2", 2), fields.Where(f => f.File!.Title == "terms.pdf").Select(f => (f.Assignee!.Label, f.Assignee.Indexing)).Single());
    }

    [Fact]
    public async Task DuplicatedTemplatesAndDocumentsKeepTheirFieldsRecipients()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var doc = await UploadAsync(client, workspaceId, "deal.pdf");
        var signer = NewEmail();
        await AddFileAsync(client, doc, "terms.pdf");
        // The copy recipient gets no field, and the signer's only field lands on deal.pdf, because
        // terms.pdf skips the single Sign recipient. Every copy below therefore holds exactly one
        // overlay.
        await PrepareAsync(client, doc, SendingOptions.Simultaneous, [(NewEmail(), FileAuthorizationType.ReceiveInitiatedCopy, 1), (signer, FileAuthorizationType.Sign, 2)]);
        // Recipients with a status, as a signed document's have (and a template saved before copies dropped them).
        Task<int> SignedAsync(int id) => Db(db => db.Assignees.Where(a => a.DocumentId == id).ExecuteUpdateAsync(a => a.SetProperty(x => x.Status, AssigneeStatus.Signed)));
        // Reads the statuses of a document's assignees.
        Task<List<AssigneeStatus?>> Statuses(int id) => Db(db => db.Assignees.Where(a => a.DocumentId == id).Select(a => a.Status).ToListAsync());
        // Marks the source document's recipients as signed directly in the database.
        await SignedAsync(doc);
        var template = (int)(await Json(await client.PostAsync($"/api/save-as-template?id={doc}", null)))["data"]!;
        // Saving as a template leaves the copied assignees with no status.
        Assert.All(await Statuses(template), Assert.Null);
        // The template is then marked signed too, so the duplicates below must clear statuses on
        // their own.
        await SignedAsync(template);

        // Duplicating a plain document through /api/duplicate is refused with Conflict; only the
        // template is accepted.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsync($"/api/duplicate?Id={doc}", null)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/api/duplicate?Id={template}", null)).StatusCode);
        // The duplicate's id is taken as the highest document id in the workspace.
        var copy = await Db(db => db.Documents.Where(d => d.WorkspaceId == workspaceId).MaxAsync(d => d.Id));
        // The other endpoint duplicates both kinds, named by From, and returns the new id.
        var fromDocument = (int)(await Json(await client.PostAsJsonAsync("/api/duplicate-document", new { Id = doc, From = "document" })))["data"]!;
        // The template copy from /api/duplicate is duplicated again through this endpoint.
        var fromTemplate = (int)(await Json(await client.PostAsJsonAsync("/api/duplicate-document", new { Id = copy, From = "template" })))["data"]!;

        // File indexes listed by title, so the file order of two documents can be compared.
        Task<List<int>> Order(int id) => Db(db => db.Files.Where(f => f.DocumentId == id).OrderBy(f => f.Title).Select(f => f.Index).ToListAsync());
        // Checks each of the three copies the same way.
        foreach (var id in new[] { copy, fromDocument, fromTemplate })
        {
            // The single field must be bound to an assignee of the copy itself, not of its source,
            // and must keep Sign authorization.
            var field = await Db(db => db.Overlays.Include(o => o.Assignee).SingleAsync(o => o.File!.DocumentId == id));
            Assert.Equal((id, FileAuthorizationType.Sign), (field.Assignee!.DocumentId, field.Assignee.Authorization));
            Assert.Equal(await Order(doc), await Order(id));
            // Every copy starts with no assignee statuses.
            Assert.All(await Statuses(id), Assert.Null);
        }
        // A copy made from a document keeps the signer's e-mail on the field.
        Assert.Equal(signer, await Db(db => db.Overlays.Where(o => o.File!.DocumentId == fromDocument).Select(o => o.Assignee!.Email).SingleAsync()));
    }

    [Fact]
    public async Task ReplacingADocumentWithATemplateBindsFieldsToTheNewRecipients()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var source = await UploadAsync(client, workspaceId, "deal.pdf");
        // One signer with a field, so the template saved next has a bound field.
        await PrepareAsync(client, source, SendingOptions.OneByOne, [(NewEmail(), FileAuthorizationType.Sign, 1)]);
        // The source document is saved as a template.
        var template = (int)(await Json(await client.PostAsync($"/api/save-as-template?id={source}", null)))["data"]!;
        // The current document is the one that gets replaced.
        var current = await UploadAsync(client, workspaceId, "old.pdf");

        // A plain document cannot be the replacement, so this answers Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("/api/replace-document", new { CurrentDocumentId = current, NewDocumentId = source, DocType = "documents" })).StatusCode);
        // With a template as the replacement the call succeeds and returns a new document.
        var replaced = await Json(await client.PostAsJsonAsync("/api/replace-document", new { CurrentDocumentId = current, NewDocumentId = template, DocType = "documents" }));
        var id = (int)replaced["data"]!["id"]!;
        // The new document keeps the current document's title "old".
        Assert.Equal("old", (string)replaced["data"]!["title"]!);
        // The new document and the source share one creator.
        Assert.Single(await Db(db => db.Documents.Where(d => d.Id == id || d.Id == source).Select(d => d.CreatorId).Distinct().ToListAsync()));
        // The current document is gone after the replacement.
        Assert.False(await Db(db => db.Documents.AnyAsync(d => d.Id == current)));
        // The copied field is bound to an assignee of the new document.
        Assert.Equal(id, await Db(db => db.Overlays.Where(o => o.File!.DocumentId == id).Select(o => o.Assignee!.DocumentId).SingleAsync()));
    }

    [Fact]
    public async Task CompletedDocumentsDownloadAsPdfsAndTheAuditTrailListsTheSteps()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var signer = NewEmail();
        var doc = await PreparedAsync(client, workspaceId, [signer]);
        // There is no certificate before completion, so this answers Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsync($"/api/DownloadCertificate/{doc.Id}", null)).StatusCode);
        await client.PutAsync($"/api/finalize-document/{doc.Id}", null);
        var link = await SigningLinkAsync(signer);
        var signerClient = SignerClient();
        // The signer opens the document before signing, then signs the first overlay and
        // finalizes.
        await signerClient.PostAsJsonAsync("/api/find-documents", new { DToken = link["dToken"], DocumentId = doc.Id, Email = link["email"] });
        await signerClient.PutAsync($"/api/find-documents/documents-sign/{doc.Id}", Signature(doc.OverlayIds[0], signer));
        await signerClient.PutAsJsonAsync($"/api/find-documents/documents-finalize/{doc.Id}", new { Email = signer });
        // Waits for mail to the sender, so that completion has finished before the downloads
        // below.
        await MailAsync(doc.SenderEmail);

        var pages = Pages(Pdf);
        // Each download endpoint returns a list of URLs; the first PDF keeps the upload's page
        // count.
        Assert.Equal(pages, Pages(await DownloadAsync((await Json(await client.GetAsync($"/api/download-document/{doc.Id}")))["data"]![0]!)));
        Assert.Equal(pages, Pages(await DownloadAsync((await Json(await client.GetAsync($"/api/download-original-document/{doc.Id}")))["data"]![0]!)));
        Assert.Equal(pages, Pages(await DownloadAsync((await Json(await client.GetAsync($"/api/download-initated-document-auth/{doc.Id}")))["data"]![0]!)));
        var certificate = Pages(await DownloadAsync((await Json(await client.PostAsync($"/api/DownloadCertificate/{doc.Id}", null)))["data"]!));
        // download-both has exactly as many pages as the document and the certificate together.
        Assert.Equal(pages + certificate, Pages(await DownloadAsync((await Json(await client.GetAsync($"/api/download-both?documentId={doc.Id}")))["data"]!)));

        var trail = (await Json(await client.GetAsync($"/api/AuditTrail?documentId={doc.Id}")))["data"]!;
        // The first trail entry is a Downloaded step, coming after the downloads above.
        Assert.Equal((int)DocumentHistoryStatus.Downloaded, (int)trail[0]!["status"]!);
        Assert.Contains(trail, h => (int)h["status"]! == (int)DocumentHistoryStatus.Completed);
        // Only some entries have a trail PDF; asking for one from the Downloaded entry gives
        // Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await client.GetAsync($"/api/audit-trail-pdf?trialId={trail[0]!["id"]}")).StatusCode);
        // Document id 0 gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/AuditTrail?documentId=0")).StatusCode);
    }

    [Fact]
    public async Task TheCertificateOfNineSignersGoesOnToASecondPage()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var signers = Enumerable.Range(0, 9).Select(_ => NewEmail()).ToArray();
        var doc = await PreparedAsync(client, workspaceId, signers);
        // The status is set to Completed directly in the database, skipping nine signings.
        await Db(db => db.Documents.Where(d => d.Id == doc.Id).ExecuteUpdateAsync(s => s.SetProperty(d => d.Status, DocumentStatus.Completed)));

        var certificate = await DownloadAsync((await Json(await client.PostAsync($"/api/DownloadCertificate/{doc.Id}", null)))["data"]!);
        // Nine signers need a second certificate page.
        Assert.Equal(2, Pages(certificate));
        // Exactly one signer address is found in page 2's raw content, which is read as Latin-1
        // text.
        Assert.Single(signers, s => System.Text.Encoding.Latin1.GetString(new PdfReader(certificate).GetPageContent(2)).Contains(s));
    }

    [Fact]
    public async Task DocumentChatsAreSentAndReadPerDocument()
    {
        // Starts with a new sender and workspace.
        var (client, workspaceId) = await SenderAsync();
        var signer = NewEmail();
        var doc = await PreparedAsync(client, workspaceId, [signer]);
        // A second, unsent document whose chat must not show up in the first document's chats.
        var other = await UploadAsync(client, workspaceId, "other.pdf");
        // The chat mail names the sender's active organization, which a registered user has.
        var organization = await Db(db => db.Workspaces.Where(w => w.Id == workspaceId).Select(w => w.Organization).SingleAsync());
        // Sets the owner's active organization directly in the database, so the chat mail has one
        // to name.
        await Db(db => db.Users.Where(u => u.Id == organization.UserId).ExecuteUpdateAsync(u => u.SetProperty(x => x.ActiveOrganizationId, organization.Id)));
        // The document is sent, so the signer is a chat party.
        await client.PutAsync($"/api/finalize-document/{doc.Id}", null);
        // The signing mail is awaited, so the document has gone out.
        await SigningLinkAsync(signer);

        // Document 0 gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/send-document-chats/0", new { TextMessage = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync($"/api/send-document-chats/{doc.Id}", new { TextMessage = "See clause 4" })).StatusCode);
        // An unsent draft also accepts chat messages.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync($"/api/send-document-chats/{other}", new { TextMessage = "Draft note" })).StatusCode);
        // The signer is mailed about the new message.
        await MailAsync(signer, "You Have a New Chat Message");

        var chats = (await Json(await client.GetAsync($"/api/document-chats/{doc.Id}")))["data"]!;
        // Chats come per document: one group titled after the document, with none of the other
        // document's messages.
        Assert.Equal("contract - Group", (string)chats.Single()["title"]!);
        // The sent text is among the group's messages.
        Assert.Contains("See clause 4", chats.Single()["messages"]!.Select(m => (string)m["textMessage"]!));
        // The list of all chats also answers OK.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/document-chats")).StatusCode);
    }
}
