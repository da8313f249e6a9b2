/*
 * Drives the bulk-template endpoints end to end. A template is built through the document and
 * template APIs, then its role list and sample sheet are read and the sheet is filled with
 * ClosedXML. The filled sheet is uploaded for processing, and the accepted rows are finalized into
 * documents. A row that fails validation comes back as an error and is left out of the contacts
 * passed to finalize. The second test covers refusals: a sheet without role columns, a PDF posted
 * as a sheet, and an unknown template id.
 */
using System.Net;
using System.Net.Http.Json;
using ClosedXML.Excel;
using e_signature_dotnet.Configurations.Enums;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;

namespace e_signature_dotnet.Tests;

// A template with two roles is sent to every row of a filled sample sheet.
[Collection("app")]
public class BulkTemplateTests(AppFactory factory) : DocumentFlow(factory)
{
    [Fact]
    public async Task SheetRowsBecomeDocumentsSentForSigning()
    {
        var (client, workspaceId) = await SenderAsync();
        var templateId = await TemplateAsync(client, workspaceId, "Buyer", "Seller");

        var roles = await Json(await client.GetAsync($"/api/bulk-templates/roles/{templateId}"));
        // Roles come back in the order of their Indexing values from TemplateAsync; the sender
        // entry labelled Me is not among them.
        Assert.Equal(new[] { "Buyer", "Seller" }, roles["data"]!.Select(r => (string)r!));

        var sample = await client.GetAsync($"/api/bulk-templates/download-sample-sheet/{templateId}");
        Assert.Equal("example.xlsx", sample.Content.Headers.ContentDisposition!.FileName);
        using var workbook = new XLWorkbook(new MemoryStream(await sample.Content.ReadAsByteArrayAsync()));
        var sheet = workbook.Worksheet(1);
        // Each role takes three columns, so role r (counting from 0) spans columns 3r+1 to 3r+3:
        // Buyer starts at column 1, Seller at column 4, and Seller's email lands in column 6.
        Assert.Equal("Buyer First Name", sheet.Cell(1, 1).GetString());
        Assert.Equal("Seller Email", sheet.Cell(1, 6).GetString());
        // Six addresses cover two per row for three rows: row 0 uses emails[0] and emails[1], row
        // 2 uses emails[4] and emails[5].
        var emails = Enumerable.Range(0, 6).Select(_ => NewEmail()).ToArray();
        for (var row = 0; row < 3; row++)
        {
            // Row 1 holds the headers, so data rows 0 to 2 go to sheet rows 2 to 4.
            sheet.Cell(row + 2, 1).Value = $"Buyer{row}";
            sheet.Cell(row + 2, 3).Value = emails[row * 2];
            sheet.Cell(row + 2, 4).Value = $"Seller{row}";
            sheet.Cell(row + 2, 6).Value = emails[row * 2 + 1];
        }
        // Sheet row 5 has a malformed buyer email and no names; processing must report it as Row 5
        // and drop it, which keeps the contact count at 3.
        sheet.Cell(5, 3).Value = "not-an-email";
        sheet.Cell(5, 6).Value = NewEmail();
        var filled = new MemoryStream();
        workbook.SaveAs(filled);

        // File and TemplateId are the form field names that process-data binds.
        var form = new MultipartFormDataContent { { new ByteArrayContent(filled.ToArray()), "File", "filled.xlsx" }, { new StringContent($"{templateId}"), "TemplateId" } };
        var processed = (await Json(await client.PostAsync("/api/bulk-templates/process-data", form)))["data"]!;
        Assert.Contains("Row 5", (string)processed["errors"]![0]!);
        var contacts = processed["contacts"]!;
        Assert.Equal(3, contacts.Count());

        // The contacts array from processing is sent back unchanged; templateName becomes each new
        // document's title, which the last assertion checks.
        var body = new JObject { ["templateId"] = templateId, ["templateName"] = "Sale contract", ["files"] = new JArray(), ["contacts"] = contacts };
        var finalize = await client.PostAsync("/api/bulk-templates/finalize", new StringContent(body.ToString(), System.Text.Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.OK, finalize.StatusCode);
        // data holds one new document id per contact row.
        var documentIds = (await Json(finalize))["data"]!.Select(d => (int)d!).ToList();
        Assert.Equal(3, documentIds.Count);
        // Both roles of every row must be mailed a link; a missing mail makes SigningLinkAsync
        // throw before NotNull is reached.
        foreach (var email in emails)
        {
            Assert.NotNull(await SigningLinkAsync(email));
        }
        // Documents made from a template are stored as DocumentType.Document, not as templates.
        Assert.All(await Db(db => db.Documents.Where(d => documentIds.Contains(d.Id)).ToListAsync()), d => Assert.Equal(("Sale contract", DocumentType.Document), (d.Title, d.Type)));
    }

    [Fact]
    public async Task SheetsWithoutTheRoleColumnsOrOfAnotherKindAreRefused()
    {
        var (client, workspaceId) = await SenderAsync();
        var templateId = await TemplateAsync(client, workspaceId, "Buyer");
        // A sheet whose only header is Email has none of the Buyer columns.
        using var workbook = new XLWorkbook();
        workbook.AddWorksheet("Recipients").Cell(1, 1).Value = "Email";
        var stream = new MemoryStream();
        workbook.SaveAs(stream);
        var wrongColumns = new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "File", "a.xlsx" }, { new StringContent($"{templateId}"), "TemplateId" } };
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/bulk-templates/process-data", wrongColumns)).StatusCode);
        // The .xlsx name alone does not get PDF bytes accepted.
        var notASheet = new MultipartFormDataContent { { new ByteArrayContent(Pdf), "File", "a.xlsx" }, { new StringContent($"{templateId}"), "TemplateId" } };
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/bulk-templates/process-data", notASheet)).StatusCode);
        // The id 999999 is assumed to match no template.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/bulk-templates/roles/999999")).StatusCode);
    }

    // Uploads a template and gives it one recipient role, with one signature field, per label; all
    // roles are asked at once.
    private async Task<int> TemplateAsync(HttpClient client, int workspaceId, params string[] labels)
    {
        // Type 1 marks the upload as a template.
        var upload = Upload(workspaceId, "template.pdf");
        upload.Add(new StringContent("1"), "Type");
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/documents", upload)).StatusCode);
        // The upload response is not read for an id; the new template is the highest-id document
        // in this test's own workspace.
        var template = await Db(db => db.Documents.Include(d => d.Files).Where(d => d.WorkspaceId == workspaceId).OrderBy(d => d.Id).LastAsync());
        var file = template.Files.Single();
        // Recipients are keyed by Label rather than email. Fields sit 60 points apart vertically,
        // so the first is at y 200 and the second at y 260.
        var body = new
        {
            DocumentId = template.Id,
            Title = "Template",
            Assignees = labels.Select((label, i) => new { Label = label, Indexing = i + 1, SenderOrReciver = 1 }).Prepend(new { Label = "Me", Indexing = 0, SenderOrReciver = 0 }),
            Files = new[] { new { file.Id, file.Title, file.Size, Overlays = labels.Select((label, i) => new { PageNo = 1, Label = label, OverlayType = 0, PositionX = 100, PositionY = 200 + 60 * i, Width = 120, Height = 40 }) } },
            whome = 2,
            SendingOption = 1,
            Type = 1
        };
        var updated = await client.PutAsJsonAsync($"/api/template/{template.Id}", body);
        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        return template.Id;
    }
}
