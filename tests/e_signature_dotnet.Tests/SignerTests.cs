/*
 * Drives the signer-facing API end to end against the test host, with each test having a sender
 * send a document and then acting as its recipients through a separate signer client. Checks are
 * made on HTTP status codes, database rows read through Db, stored mail, and SignalR pushes to the
 * notification hub. SentAsync builds on PreparedAsync by saving the full assignee, field and
 * settings body and then finalizing it. FillAndSubmitAsync opens the mailed link and fills the
 * four fields that FieldsAsync returns in overlay-type order. Mail and document copies are
 * produced by background jobs, so JobsRunAsync polls the Hangfire job table before any step that
 * depends on them.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.SignalRChatHub;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace e_signature_dotnet.Tests;

// The signer's side of a sent document (open, fill, submit, decline, share, delegate, download,
// comments, chats) and the signed-in user's notifications.
[Collection("app")]
public class SignerTests(AppFactory factory) : DocumentFlow(factory)
{
    /// <summary>
    /// Base route of the signer endpoints; a POST to the route itself opens a document from a
    /// mailed link.
    /// </summary>
    private const string Api = "/api/find-documents";

    /// <summary>
    /// Indexing is the recipient's place in the sending order. Only recipients with Authorization 0
    /// get fields in SentAsync. Password becomes the assignee's FilePassword.
    /// </summary>
    private record Recipient(string Email, int Indexing, int Authorization = 0, string? Password = null);

    /// <summary>
    /// SenderId is looked up by the sender's email so tests can match rows owned by the sender;
    /// FileId is needed for comment calls.
    /// </summary>
    private record Sent(int Id, int SenderId, string SenderEmail, int FileId);

    // Prepares a document (PreparedAsync), then prepares it again as sent here, in the given order
    // (0 one by one, 1 all at once, 2 by index groups), and sends it. Each signing recipient gets a
    // signature, text, date and approve field; sharing, delegation, signer attachments and
    // unsigned downloads are allowed.
    private async Task<Sent> SentAsync(HttpClient client, int workspaceId, int sendingOption, params Recipient[] recipients)
    {
        // Only the addresses go to PreparedAsync; indexes, authorizations and passwords are
        // applied by the PUT below.
        var prepared = await PreparedAsync(client, workspaceId, recipients.Select(r => r.Email).ToArray());
        // SingleAsync throws unless the document has exactly one file, so the body below carries
        // that one file only.
        var file = await Db(db => db.Files.SingleAsync(f => f.DocumentId == prepared.Id));
        var senderId = await Db(db => db.Users.Where(u => u.Email == prepared.SenderEmail).Select(u => u.Id).SingleAsync());
        // The sender is prepended with Indexing 0 and SenderOrReciver 0, and recipients are sent
        // with 1. Each signer is named Signer{Indexing} Test, which later appears in chat
        // notifications. Overlay types 0 to 3 go on page 1 at x = 100, 200, 300, 400. Their y is
        // 200 + 60·i, where i counts only the signing recipients, so the second signer's row sits
        // at y 260.
        var body = new
        {
            DocumentId = prepared.Id,
            Assignees = recipients.Select(r => new { FirstName = $"Signer{r.Indexing}", LastName = "Test", r.Email, r.Indexing, SenderOrReciver = 1, r.Authorization, FilePassword = r.Password })
                .Prepend(new { FirstName = "Me", LastName = "Sender", Email = prepared.SenderEmail, Indexing = 0, SenderOrReciver = 0, Authorization = 0, FilePassword = (string?)null }),
            Files = new[] { new { file.Id, file.Title, file.Size, Overlays = recipients.Where(r => r.Authorization == 0).SelectMany((r, i) => Enumerable.Range(0, 4).Select(t => new { PageNo = 1, r.Email, OverlayType = t, PositionX = 100 + 100 * t, PositionY = 200 + 60 * i, Width = 80, Height = 30 })) } },
            DocumentSetting = new { documentShare = true, signatureDelegation = true, addAttachment = true, downloadUnsignedDocument = true },
            whome = 2,
            SendingOption = sendingOption
        };
        // The document must be saved with its assignees and fields before it is finalized; a
        // non-OK status fails the test here rather than at a later step.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/documents/{prepared.Id}", body)).StatusCode);
        // Finalizing with an empty body sends the document.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync($"/api/finalize-document/{prepared.Id}", null)).StatusCode);
        // The returned record carries only ids and the sender address; everything else is read
        // back from the database when needed.
        return new Sent(prepared.Id, senderId, prepared.SenderEmail, file.Id);
    }

    // The signer's field ids: signature, text, date, approve.
    private Task<List<int>> FieldsAsync(int documentId, string email) =>
        Db(db => db.Overlays.Where(o => o.File.DocumentId == documentId && o.Email == email).OrderBy(o => o.OverlayType).Select(o => o.Id).ToListAsync());

    // A connection to the notification hub as the client's user.
    private HubConnection Hub(HttpClient client) => new HubConnectionBuilder()
        .WithUrl(new Uri(factory.Server.BaseAddress, $"/hubs/notification?access_token={client.DefaultRequestHeaders.Authorization!.Parameter}"), o =>
        {
            // Requests go through the test server's in-memory handler. The bearer token from the
            // client's Authorization header is passed as access_token in the query string instead.
            o.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
            // Long polling uses plain HTTP requests, which the in-memory handler serves.
            o.Transports = HttpTransportType.LongPolling;
        })
        .Build();

    // Waits until the background jobs of the earlier steps have run (up to 20 s).
    private async Task JobsRunAsync()
    {
        // Counts Hangfire jobs that are still pending or running, polling up to 100 times at 200
        // ms each. The ::int cast and the "Value" alias let EF Core's SqlQueryRaw<int> map the
        // scalar. If jobs remain after the last try, the loop ends without failing.
        for (var i = 0; i < 100 && await Db(db => db.Database.SqlQueryRaw<int>("select count(*)::int as \"Value\" from hangfire.job where statename in ('Enqueued', 'Processing', 'Awaiting')").SingleAsync()) > 0; i++)
            await Task.Delay(200);
    }

    // Opens the mailed link, fills every field of the signer and submits, by default once the
    // background jobs of the earlier steps have run, as a person's pace between two signers allows.
    private async Task FillAndSubmitAsync(HttpClient signer, int documentId, string email, bool afterJobs = true)
    {
        // Passing false skips the wait; this is used for later signers of an all-at-once send, who
        // submit back to back.
        if (afterJobs) await JobsRunAsync();
        // The link is read from the signer's invitation mail and is indexed by "dToken" and
        // "email".
        var link = await SigningLinkAsync(email);
        // Ordered by overlay type, the ids come back as [0] signature, [1] text, [2] date and [3]
        // approve, matching t in SentAsync.
        var fields = await FieldsAsync(documentId, email);
        // Opens the document with the link's token before any field is written.
        Assert.Equal(HttpStatusCode.OK, (await signer.PostAsJsonAsync(Api, new { DToken = link["dToken"], DocumentId = documentId, Email = email })).StatusCode);
        // The signature field is sent as content built by Signature, not as JSON like the other
        // three fields.
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsync($"{Api}/documents-sign/{documentId}", Signature(fields[0], email))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsJsonAsync($"{Api}/documents-text/{documentId}", new { OverlayId = fields[1], Text = "Agreed" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsJsonAsync($"{Api}/documents-date/{documentId}", new { OverlayId = fields[2], Date = "2026-01-31" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsJsonAsync($"{Api}/documents-approve/{documentId}", new { OverlayId = fields[3], IsChecked = true })).StatusCode);
        // Finalizing with the signer's email submits that signer.
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsJsonAsync($"{Api}/documents-finalize/{documentId}", new { Email = email })).StatusCode);
    }

    [Fact]
    public async Task SigningLinkOpensTheDocumentAndTheFilePasswordIsChecked()
    {
        // Alice has a file password; bob has none and his address starts with a plus-sign prefix.
        var (client, workspaceId) = await SenderAsync();
        var (alice, bob) = (NewEmail(), "bob+" + NewEmail());
        var doc = await SentAsync(client, workspaceId, 1, new Recipient(alice, 1, Password: "open-sesame"), new Recipient(bob, 2));
        var signer = SignerClient();
        var link = await SigningLinkAsync(alice);
        var open = new { DToken = link["dToken"], DocumentId = doc.Id, Email = alice };
        // An address that is not a well-formed email is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await signer.PostAsJsonAsync(Api, open with { Email = "alice.signers.test" })).StatusCode);

        // A successful open returns the assignee, whose id and password flag drive the next steps.
        var assignee = (await Json(await signer.PostAsJsonAsync(Api, open)))["data"]!["assignee"]!;
        Assert.True((bool)assignee["isPasswordRequired"]!);
        // The wrong password is one character short of the right one and must give 401.
        var password = new { Email = alice, AssigneeId = (int)assignee["id"]!, Password = "open-sesam", DToken = link["dToken"] };
        Assert.Equal(HttpStatusCode.Unauthorized, (await signer.PutAsJsonAsync($"/api/password-protected-doc/{doc.Id}", password)).StatusCode);
        // The same request with the right password succeeds.
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsJsonAsync($"/api/password-protected-doc/{doc.Id}", password with { Password = "open-sesame" })).StatusCode);
        // Passing the password check moves the document to Viewed.
        Assert.Equal(DocumentStatus.Viewed, await Db(db => db.Documents.Where(d => d.Id == doc.Id).Select(d => d.Status).SingleAsync()));

        // An address with a plus sign comes back from its link as it was sent.
        var bobView = await Json(await signer.PostAsJsonAsync(Api, open with { Email = (await SigningLinkAsync(bob))["email"] }));
        // Bob sent no FilePassword, so opening his view reports that no password is needed.
        Assert.False((bool)bobView["data"]!["assignee"]!["isPasswordRequired"]!);
    }

    [Fact]
    public async Task SavedSignaturesAreUploadedUsedAndRemoved()
    {
        var (client, workspaceId) = await SenderAsync();
        var alice = NewEmail();
        // One-by-one sending with a single signer.
        var doc = await SentAsync(client, workspaceId, 0, new Recipient(alice, 1));
        // Called for its effect only; the returned link is discarded.
        await SigningLinkAsync(alice);
        var signer = SignerClient();
        // The signature is uploaded as a base64 PNG data URL.
        var upload = await Json(await signer.PostAsJsonAsync($"{Api}/upload-assignee-signatures", new { Email = alice, DocumentId = doc.Id, Signature = "data:image/png;base64," + Convert.ToBase64String(Png) }));
        var saved = (int)upload["data"]!["id"]!;
        // A plain HttpClient outside the test server fetches the returned image URL, and the bytes
        // must equal the uploaded PNG.
        Assert.Equal(Png, await new HttpClient().GetByteArrayAsync((string)upload["data"]!["image"]!));
        var fetch = new { Email = alice, DocumentId = doc.Id };
        // Exactly one saved signature is listed, and it is the uploaded one.
        Assert.Equal(saved, (int)(await Json(await signer.PostAsJsonAsync($"{Api}/fetch-assignee-signatures", fetch)))["data"]!.Single()["id"]!);

        // The signature field is signed by referring to the saved signature's id in a multipart
        // form instead of sending an image.
        var sign = new MultipartFormDataContent { { new StringContent($"{(await FieldsAsync(doc.Id, alice))[0]}"), "OverlayId" }, { new StringContent(alice), "Email" }, { new StringContent($"{saved}"), "SignatureId" } };
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsync($"{Api}/documents-sign/{doc.Id}", sign)).StatusCode);

        // An id that is not one of the signer's saved signatures gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await signer.PostAsJsonAsync($"{Api}/remove-assignee-signatures", new { Email = alice, DocumentId = doc.Id, SignatureIds = new[] { saved + 1000 } })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await signer.PostAsJsonAsync($"{Api}/remove-assignee-signatures", new { Email = alice, DocumentId = doc.Id, SignatureIds = new[] { saved } })).StatusCode);
        // After removal, the fetch returns an empty list.
        Assert.Empty((await Json(await signer.PostAsJsonAsync($"{Api}/fetch-assignee-signatures", fetch)))["data"]!);
    }

    // Each signer's mail names the document's workspace ("Main") and, with no subject set,
    // the standard subject; once all have submitted, the owner's hub client (and no other user's)
    // is pushed the completion count: the document's recipients. Sent all at once, the signers
    // submit back to back; each party still gets one completed copy.
    [Theory]
    [InlineData(0, new[] { 1, 2 })]
    [InlineData(1, new[] { 1, 2 })]
    [InlineData(2, new[] { 1, 1, 2 })]
    public async Task SignersFillEveryFieldAndSubmitInTheSendingOrderUntilCompleted(int sendingOption, int[] order)
    {
        // Cases: 0 is one by one with indexes 1 and 2; 1 is all at once; 2 is by index groups,
        // where the first two signers share group 1.
        var (client, workspaceId) = await SenderAsync();
        var signers = order.Select(i => new Recipient(NewEmail(), i)).ToArray();
        var doc = await SentAsync(client, workspaceId, sendingOption, signers);
        // A second, unrelated user also connects so the test can check that the completion push
        // reaches the owner only.
        var (owner, other) = (Hub(client), Hub((await TestUsers.CreateAsync(factory)).Client));
        var (completed, others) = (new TaskCompletionSource<int>(), 0);
        // Only a positive count completes the wait, and TrySetResult ignores any later pushes.
        owner.On<JsonElement>(MessageTypeConstants.REALTIME_TO_NOTIFY_COMPLETION_DOCUMENT, m => { if (m.GetProperty("count").GetInt32() is > 0 and var n) completed.TrySetResult(n); });
        // Counts every completion push the unrelated user receives; it must stay at zero.
        other.On<JsonElement>(MessageTypeConstants.REALTIME_TO_NOTIFY_COMPLETION_DOCUMENT, _ => others++);
        await Task.WhenAll(owner.StartAsync(), other.StartAsync());
        var signer = SignerClient();
        foreach (var s in signers)
        {
            // Waits for each signer's invitation in turn before that signer acts.
            var mail = await MailAsync(s.Email);
            Assert.Equal("Document Ready for Signature: “contract”", mail.Subject);
            Assert.Contains(">Main | ", mail.HtmlBody);
            // Everyone waits for jobs except the later signers of an all-at-once send. For
            // example, with option 1 and signers [1, 2], only the first waits.
            await FillAndSubmitAsync(signer, doc.Id, s.Email, sendingOption != 1 || s == signers[0]);
        }

        // Completion is mailed to the sender.
        Assert.NotNull(await TestMail.WaitForAsync(doc.SenderEmail, m => m.Contains("Completed Document: contract")));
        // Jobs are drained before the mail folder is counted, so late copies would be seen.
        await JobsRunAsync();
        // Each signer and the sender must have exactly one stored mail with the completed subject,
        // found by the *_{email}.eml file name.
        Assert.All(signers.Select(s => s.Email).Append(doc.SenderEmail), e => Assert.Single(Directory.GetFiles(TestMail.Folder, $"*_{e}.eml"), f => System.IO.File.ReadAllText(f).Contains("Completed Document: contract")));
        var overlays = await Db(db => db.Overlays.Where(o => o.File.DocumentId == doc.Id).ToListAsync());
        // Each overlay must hold its own filled value: a signature id, the text, the date or the
        // approve check.
        Assert.All(overlays, o => Assert.True(o.SignatureId != null || o.OverlayText == "Agreed" || o.OverlayDate == new DateTime(2026, 1, 31) || o.IsChecked == true));
        Assert.Equal(DocumentStatus.Completed, await Db(db => db.Documents.Where(d => d.Id == doc.Id).Select(d => d.Status).SingleAsync()));
        // The signed file carries the document's stamp.
        var document = (await Json(await client.GetAsync($"/api/documents/{doc.Id}")))["data"]!;
        // The signed file's page text must contain the document's slug after "Doc ID:".
        Assert.Contains($"Doc ID: {document["slug"]}", PageText(await new HttpClient().GetByteArrayAsync((string)document["files"]![0]!["signedFileContent"]!)));
        // The count pushed to the owner equals the number of recipients, 2 or 3 in these cases.
        Assert.Equal(signers.Length, await completed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(0, others);
        // Both hub connections are closed so the test leaves no open connections.
        await Task.WhenAll(owner.DisposeAsync().AsTask(), other.DisposeAsync().AsTask());
    }

    [Fact]
    public async Task SignerAttachmentsGoWithTheInProgressCopy()
    {
        var (client, workspaceId) = await SenderAsync();
        var (quinn, rita, sid) = (NewEmail(), NewEmail(), NewEmail());
        // Rita has ReceiveInitiatedCopy authorization, so SentAsync gives her no fields. The order
        // is quinn, then rita, then sid.
        var doc = await SentAsync(client, workspaceId, 0, new Recipient(quinn, 1), new Recipient(rita, 2, Authorization: (int)FileAuthorizationType.ReceiveInitiatedCopy), new Recipient(sid, 3));
        var signer = SignerClient();
        // The multipart form carries the signer's email, the file and the attachment's display
        // name.
        var attachment = new MultipartFormDataContent { { new StringContent(quinn), "Email" }, { new ByteArrayContent(Png), "Attachment", "id.png" }, { new StringContent("ID card"), "Name" } };
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsync($"{Api}/document-attachments/{doc.Id}", attachment)).StatusCode);
        // The listed attachment reports the name that was given, not the uploaded file name.
        Assert.Equal("ID card", (string)(await Json(await signer.GetAsync($"{Api}/document-attachments/{doc.Id}")))["data"]![0]!["name"]!);

        // Jobs are drained first so the stored copy read next is the one made at sending.
        await JobsRunAsync();
        var sentCopy = await Db(db => db.Documents.Where(d => d.Id == doc.Id).Select(d => d.InitiatedCopy).SingleAsync());
        await FillAndSubmitAsync(signer, doc.Id, quinn);
        var copy = await MailAsync(rita);
        // Rita's copy carries the document and the signer's attachment, named from Name plus the
        // file's extension.
        Assert.Equal(new[] { "contract.pdf", "ID card.png" }, copy.Attachments.Select(a => a.ContentDisposition.FileName));
        // The in-progress copy made after the signer's submit, before the next signer is mailed, is stored as the document's.
        await MailAsync(sid);
        Assert.NotEqual(sentCopy, await Db(db => db.Documents.Where(d => d.Id == doc.Id).Select(d => d.InitiatedCopy).SingleAsync()));
    }

    [Fact]
    public async Task SignerDeclinesOrAsksForARevisionWithARequestType()
    {
        var (client, workspaceId) = await SenderAsync();
        // Creates a request type linked to this workspace.
        await client.PostAsJsonAsync("/api/typerequest", new { Name = "Wrong amount", Type = 0, WorkSpaceIds = new[] { workspaceId } });
        // SingleAsync assumes the workspace has exactly one request type, the one just created.
        var requestTypeId = await Db(db => db.RequestTypeWorkspaces.Where(r => r.WorkspaceId == workspaceId).Select(r => r.RequestTypeId).SingleAsync());
        var (alice, bob) = (NewEmail(), NewEmail());
        // Two separate documents, so one can be revised and the other declined.
        var revised = await SentAsync(client, workspaceId, 0, new Recipient(alice, 1));
        var declined = await SentAsync(client, workspaceId, 0, new Recipient(bob, 1));
        await SigningLinkAsync(alice);
        await SigningLinkAsync(bob);
        var signer = SignerClient();

        // Status 0 is a revision request. RequestTypeId is sent as a string.
        var revision = new { Status = 0, RequestTypeId = $"{requestTypeId}", Message = "Clause 3 is wrong", Email = alice };
        // An out-of-range status of 5 gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await signer.PutAsJsonAsync($"{Api}/update-document-statuses/{revised.Id}", revision with { Status = 5 })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsJsonAsync($"{Api}/update-document-statuses/{revised.Id}", revision)).StatusCode);
        // Status 1 declines the other document.
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsJsonAsync($"{Api}/update-document-statuses/{declined.Id}", revision with { Status = 1, Email = bob })).StatusCode);

        // The revised document was sent first, and the test relies on ordering by id to put it
        // first.
        var docs = await Db(db => db.Documents.Include(d => d.Assignees).Where(d => d.Id == revised.Id || d.Id == declined.Id).OrderBy(d => d.Id).ToListAsync());
        Assert.Equal((DocumentStatus.RevisionRequest, requestTypeId), (docs[0].Status, docs[0].RequestTypeId));
        // Declining marks both the document and its single assignee as declined.
        Assert.Equal((DocumentStatus.Declined, AssigneeStatus.Declined), (docs[1].Status, docs[1].Assignees.Single().Status));
        // The sender is mailed the revision request.
        Assert.NotNull(await TestMail.WaitForAsync(revised.SenderEmail, m => m.Contains("Revision Request: contract")));
    }

    [Fact]
    public async Task SignerOfAnExpiredDocumentAsksForRenewal()
    {
        var (client, workspaceId) = await SenderAsync();
        var alice = NewEmail();
        var doc = await SentAsync(client, workspaceId, 0, new Recipient(alice, 1));
        await SigningLinkAsync(alice);
        // Sets the status in the database directly, without going through the API.
        await Db(db => db.Documents.Where(d => d.Id == doc.Id).ExecuteUpdateAsync(s => s.SetProperty(d => d.Status, DocumentStatus.Expired)));
        var signer = SignerClient();
        // Any token works here, because the expired document gives 410 Gone.
        var opened = await signer.PostAsJsonAsync(Api, new { DToken = "t", DocumentId = doc.Id, Email = alice });
        Assert.Equal(HttpStatusCode.Gone, opened.StatusCode);

        // The 410 body still carries the assignee and the adminId needed for the renewal request.
        var expired = (await Json(opened))["data"]!;
        var renewal = new { DocumentId = doc.Id, AssigneeId = (int)expired["assignee"]!["id"]!, UserId = (int)expired["adminId"]!, Reason = "Please extend" };
        Assert.Equal(HttpStatusCode.OK, (await signer.PostAsJsonAsync($"{Api}/request-renewals", renewal)).StatusCode);
        // The request is stored against the sender's user id, so the adminId returned is the
        // sender's.
        Assert.Equal("Please extend", await Db(db => db.RenewalRequests.Where(r => r.DocumentId == doc.Id && r.UserId == doc.SenderId).Select(r => r.Reason).SingleAsync()));
        // A renewal-request notification is also stored for the document.
        Assert.True(await Db(db => db.Notifications.AnyAsync(n => n.DocumentId == doc.Id && n.Type == NotificationType.DocumentRenewalRequest)));
    }

    [Fact]
    public async Task SignerSharesTheDocumentAndTheLinkShowsIt()
    {
        var (client, workspaceId) = await SenderAsync();
        var (alice, friend) = (NewEmail(), NewEmail());
        var doc = await SentAsync(client, workspaceId, 0, new Recipient(alice, 1));
        await SigningLinkAsync(alice);
        var signer = SignerClient();
        // The signer shares the document with one new address.
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsJsonAsync($"{Api}/document-share/{doc.Id}", new { Email = alice, ShareWith = new[] { friend } })).StatusCode);

        // The friend receives a link mail of their own.
        var link = await SigningLinkAsync(friend);
        // The address read from the link is URL-unescaped before it is posted back.
        var view = new { DToken = link["dToken"], DocumentId = doc.Id, Email = Uri.UnescapeDataString(link["email"]) };
        var shared = await Json(await signer.PostAsJsonAsync($"{Api}/get-public-shared-document", view));
        // The shared file URL is fetched outside the test server, and its first four bytes must be
        // the PDF header.
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(await new HttpClient().GetByteArrayAsync((string)shared["data"]!["files"]![0]!["fileContent"]!), 0, 4));
        // The same link view must also be accepted by the shared-documents endpoint.
        Assert.Equal(HttpStatusCode.OK, (await signer.PostAsJsonAsync($"{Api}/shared-documents", view)).StatusCode);
    }

    [Fact]
    public async Task SignerDelegatesToANewPersonWhoTakesTheFields()
    {
        var (client, workspaceId) = await SenderAsync();
        var (nora, omar, paul) = (NewEmail(), NewEmail(), NewEmail());
        var doc = await SentAsync(client, workspaceId, 0, new Recipient(nora, 1), new Recipient(omar, 2));
        await SigningLinkAsync(nora);
        var signer = SignerClient();
        var delegation = new { Email = nora, DelegateEmail = omar, FirstName = "Paul", LastName = "Test", Reason = "On leave" };
        // Delegating to omar, who is already a recipient, gives 409.
        Assert.Equal(HttpStatusCode.Conflict, (await signer.PutAsJsonAsync($"{Api}/document-delegation/{doc.Id}", delegation)).StatusCode);
        // A new address is accepted as the delegate.
        Assert.Equal(HttpStatusCode.OK, (await signer.PutAsJsonAsync($"{Api}/document-delegation/{doc.Id}", delegation with { DelegateEmail = paul })).StatusCode);

        // After delegating, nora can no longer open the document.
        Assert.Equal(HttpStatusCode.NotFound, (await signer.PostAsJsonAsync(Api, new { DToken = "t", DocumentId = doc.Id, Email = nora })).StatusCode);
        // FieldsAsync finds fields under paul's email, so delegation moved nora's fields to him.
        await FillAndSubmitAsync(signer, doc.Id, paul);
        // In one-by-one order, paul's submit leads to omar's invitation.
        Assert.NotNull(await TestMail.WaitForAsync(omar));
    }

    [Fact]
    public async Task SignerDownloadsTheDocumentAndTheInProgressCopyWhenAllowed()
    {
        var (client, workspaceId) = await SenderAsync();
        var alice = NewEmail();
        var doc = await SentAsync(client, workspaceId, 0, new Recipient(alice, 1));
        await SigningLinkAsync(alice);
        var signer = SignerClient();
        // The email is escaped because it goes into a query string.
        async Task<HttpResponseMessage> Download(string what) => await signer.GetAsync($"{Api}/{what}/{doc.Id}?assigneeEmail={Uri.EscapeDataString(alice)}");

        // Downloading is allowed because SentAsync sets downloadUnsignedDocument.
        var download = await Json(await Download("download"));
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(await new HttpClient().GetByteArrayAsync((string)download["data"]![0]!), 0, 4));
        // Downloading the in-progress copy gives 409 while its setting is off; SentAsync leaves it
        // unset.
        Assert.Equal(HttpStatusCode.Conflict, (await Download("download-initiated-document")).StatusCode);

        var settingsId = await Db(db => db.DocumentSettings.Where(s => s.DocumentId == doc.Id).Select(s => s.Id).SingleAsync());
        // The sender turns the setting on through the settings row's own id.
        await client.PutAsJsonAsync($"/api/update-settings/{settingsId}", new { downloadIntiatedDocument = true });
        // With the setting on, the same download succeeds.
        Assert.Equal(HttpStatusCode.OK, (await Download("download-initiated-document")).StatusCode);
    }

    [Fact]
    public async Task SignerAndSenderCommentAtAPlaceOnThePage()
    {
        var (client, workspaceId) = await SenderAsync();
        var alice = NewEmail();
        var doc = await SentAsync(client, workspaceId, 0, new Recipient(alice, 1));
        var assigneeId = await Db(db => db.Assignees.Where(a => a.DocumentId == doc.Id).Select(a => a.Id).SingleAsync());
        var signer = SignerClient();
        // Both comments use the same page and position, so they form one thread.
        var place = new { DocumentId = doc.Id, doc.FileId, PageNo = 1, PositionX = 150.0, PositionY = 420.0 };
        // The signer identifies by email.
        Assert.Equal(HttpStatusCode.OK, (await signer.PostAsJsonAsync($"{Api}/documents-addcomment", new { place.DocumentId, place.FileId, place.PageNo, place.PositionX, place.PositionY, Comment = "Is clause 2 right?", Email = alice })).StatusCode);
        // The sender addresses the comment by the assignee's id.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/documents-addcomment", new { place.DocumentId, place.FileId, place.PageNo, place.PositionX, place.PositionY, Comment = "Yes.", AssigneeId = assigneeId })).StatusCode);

        var comments = await Json(await signer.PostAsJsonAsync($"{Api}/documents-getcomments", new { place.DocumentId, place.FileId, place.PageNo, place.PositionX, place.PositionY, AssigneeId = assigneeId, InitiatorId = doc.SenderId }));
        // Comments come back in the order they were added.
        Assert.Equal(new[] { "Is clause 2 right?", "Yes." }, comments["data"]!.Select(c => (string)c["comment"]!));
        var overlays = await Json(await signer.PostAsJsonAsync($"{Api}/documents-getoverlays", new { DocumentId = doc.Id, AssigneId = assigneeId, InitiatorId = doc.SenderId }));
        // The thread's overlay summary shows 2 messages, with the sender's reply as the last one.
        Assert.Equal((2, "Yes."), ((int)overlays["data"]![0]!["messageCount"]!, (string)overlays["data"]![0]!["lastMessage"]!));
    }

    // Sent to all at once, every signer sees the messages of the last year.
    [Fact]
    public async Task GroupChatCarriesTheMessagesOfSignersAndSender()
    {
        var (client, workspaceId) = await SenderAsync();
        var (alice, bob) = (NewEmail(), NewEmail());
        // Sent all at once, so both signers are invited together.
        var doc = await SentAsync(client, workspaceId, 1, new Recipient(alice, 1), new Recipient(bob, 2));
        // Waits on bob's invitation before the chat calls.
        await SigningLinkAsync(bob);
        // The sender's chat mails name its active organization, which registration sets.
        var organizationId = await Db(db => db.Workspaces.Where(w => w.Id == workspaceId).Select(w => w.OrganizationId).SingleAsync());
        // Sets the sender's active organization directly to the workspace's organization.
        await Db(db => db.Users.Where(u => u.Id == doc.SenderId).ExecuteUpdateAsync(u => u.SetProperty(x => x.ActiveOrganizationId, organizationId)));
        var signer = SignerClient();
        // Alice posts through the public chat endpoint using her email.
        Assert.Equal(HttpStatusCode.OK, (await signer.PostAsJsonAsync("/api/public-chats/send", new { DocumentId = doc.Id, TextMessage = "Hi from Alice", Email = alice })).StatusCode);
        // The sender posts through the signed-in endpoint.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync($"/api/send-document-chats/{doc.Id}", new { TextMessage = "Hello signers" })).StatusCode);

        // Bob, who posted nothing, reads the chat and must see both messages.
        var chat = await Json(await signer.PostAsJsonAsync("/api/public-chats", new { DocumentId = doc.Id, Email = bob }));
        var texts = chat["data"]!["messages"]!.Select(m => (string)m["textMessage"]!).ToList();
        Assert.Contains("Hi from Alice", texts);
        Assert.Contains("Hello signers", texts);
    }

    [Fact]
    public async Task DocumentChatIsListedReadAndSentAndNotifiesTheWorkspace()
    {
        var (client, workspaceId) = await SenderAsync();
        var alice = NewEmail();
        var doc = await SentAsync(client, workspaceId, 0, new Recipient(alice, 1));
        var signer = SignerClient();
        // The email is escaped for the query string.
        var groups = await Json(await signer.GetAsync($"/api/list-public-doc-groups/{doc.Id}?assigneeEmail={Uri.EscapeDataString(alice)}"));
        // The document must have exactly one chat group.
        var chatId = (int)groups["data"]!["chats"]!.Single()["chat"]!["id"]!;
        // The message is posted to that group by the signer.
        Assert.Equal(HttpStatusCode.OK, (await signer.PostAsJsonAsync("/api/send-public-doc-chat", new { Text = "Ping", Email = alice, DocumentId = doc.Id, GroupId = chatId })).StatusCode);

        var chat = await Json(await signer.GetAsync($"/api/get-public-doc-chats/{doc.Id}/{chatId}?assigneeEmail={Uri.EscapeDataString(alice)}"));
        // Reading the group back returns the single message.
        Assert.Equal("Ping", (string)chat["data"]!["docChatMessages"]!.Single()["messageText"]!);
        // The notification is created asynchronously, so this polls up to 50 times at 200 ms each.
        for (var i = 0; i < 50 && !await Db(db => db.Notifications.AnyAsync(n => n.UserId == doc.SenderId && n.Type == NotificationType.ChatMessage)); i++) await Task.Delay(200);
        // The text joins the signer's name from SentAsync, Signer1 Test, with the message.
        Assert.Equal("Signer1 Test: Ping", await Db(db => db.Notifications.Where(n => n.UserId == doc.SenderId && n.Type == NotificationType.ChatMessage).Select(n => n.Message).SingleAsync()));
    }

    // Sending notifies the sender (DocumentSent); the signer's comment adds CommentAdded.
    [Fact]
    public async Task NotificationsAreListedCountedMarkedAndDeleted()
    {
        var (client, workspaceId) = await SenderAsync();
        var alice = NewEmail();
        var doc = await SentAsync(client, workspaceId, 0, new Recipient(alice, 1));
        // A comment without a position is enough to create a notification.
        await SignerClient().PostAsJsonAsync($"{Api}/documents-addcomment", new { DocumentId = doc.Id, doc.FileId, PageNo = 1, Comment = "Hm", Email = alice });
        async Task<JToken> List(object filter) => (await Json(await client.PostAsJsonAsync("/api/notifications/get-all", filter)))["data"]!;
        async Task<int> Unread() => (int)(await Json(await client.GetAsync("/api/notifications/unread-count")))["data"]!["unreadCount"]!;

        // A page size of 1 shows paging: totalCount is 2 and hasNext is true, and the newest
        // notification, CommentAdded, comes first.
        var page = await List(new { PageNo = 0, PageSize = 1 });
        var comment = (int)page["data"]![0]!["id"]!;
        Assert.Equal((2, true, (int)NotificationType.CommentAdded), ((int)page["totalCount"]!, (bool)page["hasNext"]!, (int)page["data"]![0]!["type"]!));
        // Filtering by type returns only the DocumentSent notification.
        Assert.Equal((int)NotificationType.DocumentSent, (int)(await List(new { NotificationType = NotificationType.DocumentSent }))["data"]!.Single()["type"]!);
        // Both notifications start unread.
        Assert.Equal(2, await Unread());

        // An empty id list gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync("/api/notifications/mark-as-read", new { NotificationIds = Array.Empty<int>() })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/notifications/mark-as-read", new { NotificationIds = new[] { comment } })).StatusCode);
        // After marking the comment as read, only DocumentSent remains unread.
        Assert.Equal((int)NotificationType.DocumentSent, (int)(await List(new { FilterBy = NotificationFilterType.Unread }))["data"]!.Single()["type"]!);
        // Marking all as read brings the unread count to 0.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync("/api/notifications/mark-all-as-read", null)).StatusCode);
        Assert.Equal(0, await Unread());

        // An id far beyond the existing ones gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/notifications/{comment + 100000}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/notifications/{comment}")).StatusCode);
        // One notification remains after the deletion.
        Assert.Equal(1, (int)(await List(new { PageNo = 0 }))["totalCount"]!);
    }

    [Fact]
    public async Task NotificationIsPushedToTheConnectedUser()
    {
        var (client, workspaceId) = await SenderAsync();
        var alice = NewEmail();
        var doc = await SentAsync(client, workspaceId, 0, new Recipient(alice, 1));
        // The hub connects as the sender.
        var hub = Hub(client);
        var pushed = new TaskCompletionSource<JsonElement>();
        var unread = new TaskCompletionSource<int>();
        // Handlers are registered before StartAsync so that no push arrives before they are in
        // place.
        hub.On<JsonElement>("ReceiveNotification", n => pushed.TrySetResult(n));
        hub.On<int>("UnreadCountUpdated", n => unread.TrySetResult(n));
        await hub.StartAsync();

        // The signer's comment triggers the push.
        await SignerClient().PostAsJsonAsync($"{Api}/documents-addcomment", new { DocumentId = doc.Id, doc.FileId, PageNo = 1, Comment = "Hm", Email = alice });
        var notification = await pushed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // The pushed type comes as a string, not as the enum's number.
        Assert.Equal(("CommentAdded", doc.Id), (notification.GetProperty("type").GetString(), notification.GetProperty("documentId").GetInt32()));
        // The pushed unread count is 2: DocumentSent plus CommentAdded.
        Assert.Equal(2, await unread.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // Disposing closes the connection.
        await hub.DisposeAsync();
    }
}
