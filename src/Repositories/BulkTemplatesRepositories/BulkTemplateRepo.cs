/*
 * Turns one template into many documents that are sent for signing. DownloadSampleSheet writes one
 * header cell per role and field, in the role order given by RolesQuery. ProcessFile reads a
 * filled-in sheet back into one contact list per valid row, plus per-row error messages.
 * ProcessTemplates takes those lists, duplicates the template once per row, writes each contact
 * onto the assignees with the matching label and onto their overlays, and finalizes each copy.
 * Each public method first answers 404 when the template yields no roles.
 */
using System.Net.Mail;
using ClosedXML.Excel;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO.BulkTemplateDto;
using e_signature_dotnet.Repositories.DocRepo;
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.src.DTO.BulkTemplateDto;
using e_signature_dotnet.src.Services.Documents;
using e_signature_dotnet.Utils;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Repositories.BulkTemplatesRepositories;

/// <summary>
/// The roles of a template are its assignees' labels. The sheet has a first name, last name and
/// e-mail column for each role, and each of its rows becomes one document made from the template.
/// </summary>
public class BulkTemplateRepo : IBulkTemplateRepo
{
    /// <summary>
    /// Header suffixes, in column order; for example, role Buyer gets the headers "Buyer First
    /// Name", "Buyer Last Name" and "Buyer Email".
    /// </summary>
    private static readonly string[] RoleColumns = { "First Name", "Last Name", "Email" };
    private readonly DatabaseContext _dbContext;
    private readonly IDocuments _documents;
    private readonly IDocumentRepo _documentRepo;

    public BulkTemplateRepo(DatabaseContext dbContext, IDocuments documents, IDocumentRepo documentRepo)
    {
        _dbContext = dbContext;
        _documents = documents;
        _documentRepo = documentRepo;
    }

    public async Task<ResponseType> GetTemplateRoles(int templateId)
    {
        var roles = await RolesQuery(templateId).ToListAsync();
        if (roles.Count == 0)
        {
            return NoTemplateRoles();
        }
        return new ResponseType { Message = "Template roles fetched successfully.", Data = roles };
    }

    public async Task<ResponseType> DownloadSampleSheet(int templateId)
    {
        var roles = await RolesQuery(templateId).ToListAsync();
        if (roles.Count == 0)
        {
            return NoTemplateRoles();
        }
        var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Recipients");
        // Columns start at 1 and continue across roles: with roles A and B, A takes columns 1–3
        // and B takes columns 4–6.
        var column = 1;
        foreach (var role in roles)
        {
            foreach (var name in RoleColumns)
            {
                sheet.Cell(1, column++).Value = $"{role} {name}";
            }
        }
        // Data carries the XLWorkbook object itself; the caller turns it into a file.
        return new ResponseType { Message = "Sample sheet generated successfully.", Data = workbook };
    }

    public ResponseType ProcessFile(ProcessFileDto processFileDto)
    {
        var roles = RolesQuery(processFileDto.TemplateId).ToList();
        if (roles.Count == 0)
        {
            return NoTemplateRoles();
        }
        var contacts = new List<List<MyContactDto>>();
        var errors = new List<string>();
        try
        {
            using var stream = processFileDto.File.OpenReadStream();
            using var workbook = new XLWorkbook(stream);
            var sheet = workbook.Worksheets.First();
            // Maps the trimmed header text in row 1 to its column number, ignoring case. Two
            // headers that differ only in case or surrounding spaces make ToDictionary throw, and
            // the catch below turns that into a 400.
            var headers = sheet.Row(1).CellsUsed().ToDictionary(c => c.GetString().Trim(), c => c.Address.ColumnNumber, StringComparer.OrdinalIgnoreCase);
            // Collects every expected header the sheet lacks, so a single reply names all of them.
            var missing = roles.SelectMany(r => RoleColumns.Select(n => $"{r} {n}")).Where(h => !headers.ContainsKey(h)).ToList();
            if (missing.Count > 0)
            {
                return new ResponseType { StatusCode = 400, Message = "The sheet lacks the columns: " + string.Join(", ", missing) };
            }
            foreach (var row in sheet.RowsUsed().Where(r => r.RowNumber() > 1))
            {
                var rowContacts = roles.Select(role => new MyContactDto
                {
                    Role = role,
                    FirstName = row.Cell(headers[$"{role} First Name"]).GetString().Trim(),
                    LastName = row.Cell(headers[$"{role} Last Name"]).GetString().Trim(),
                    Email = row.Cell(headers[$"{role} Email"]).GetString().Trim()
                }).ToList();
                // A row is kept only when every role's e-mail parses as an address, and blank
                // cells fail this test. Otherwise each bad address goes into errors and the whole
                // row is skipped.
                var invalid = rowContacts.Where(c => !MailAddress.TryCreate(c.Email, out _)).ToList();
                if (invalid.Count > 0)
                {
                    errors.AddRange(invalid.Select(c => $"Row {row.RowNumber()}: '{c.Email}' is not a valid e-mail for {c.Role}."));
                    continue;
                }
                contacts.Add(rowContacts);
            }
        }
        catch (Exception ex)
        {
            return new ResponseType { StatusCode = 400, Message = "The file could not be read as a spreadsheet: " + ex.Message };
        }
        // When no row was valid, the reply is a 400, but Data still carries the collected errors.
        if (contacts.Count == 0)
        {
            return new ResponseType { StatusCode = 400, Message = "No valid row found in the sheet.", Data = new { Contacts = contacts, Errors = errors } };
        }
        return new ResponseType { Message = "File processed successfully.", Data = new { Contacts = contacts, Errors = errors } };
    }

    public async Task<ResponseType> ProcessTemplates(ProcessTemplateDto processTemplateDto, string clientIp)
    {
        // Only the template's roles are checked here; the contact rows are not validated again.
        if (!await RolesQuery(processTemplateDto.TemplateId).AnyAsync())
        {
            return NoTemplateRoles();
        }
        var documentIds = new List<int>();
        foreach (var row in processTemplateDto.Contacts)
        {
            // Makes a fresh copy of the template for each contact row; Data of the reply is cast
            // to the new document's id.
            var duplicate = await _documents.DuplicateDocument(new DocumentDuplicateDto { Id = processTemplateDto.TemplateId, From = "template" });
            if (duplicate.StatusCode != 200)
            {
                // Processing stops at the first failure. Copies already finalized for earlier rows
                // remain, and their ids are not returned.
                return duplicate;
            }
            int documentId = (int)duplicate.Data;
            // Reloads the copy with its assignees and their overlays so that the edits below are
            // tracked and saved in one call.
            var document = await _dbContext.Documents
                .Include(d => d.Assignees).ThenInclude(a => a.Overlays)
                .FirstAsync(d => d.Id == documentId);
            document.Title = processTemplateDto.TemplateName;
            foreach (var contact in row)
            {
                // Assignees are matched to a role by Label. If several assignees share the label,
                // all of them are filled in; a role with no match changes nothing.
                foreach (var assignee in document.Assignees.Where(a => a.Label == contact.Role))
                {
                    assignee.Email = contact.Email;
                    assignee.FirstName = contact.FirstName;
                    assignee.LastName = contact.LastName;
                    foreach (var overlay in assignee.Overlays)
                    {
                        // Overlays carry their own Email, so it is updated to match the
                        // assignee's.
                        overlay.Email = contact.Email;
                    }
                }
            }
            await _dbContext.SaveChangesAsync();

            var sent = await _documentRepo.FinalizeDocument(documentId, clientIp);
            if (sent.StatusCode != 200)
            {
                return sent;
            }
            documentIds.Add(documentId);
        }
        return new ResponseType { Message = $"{documentIds.Count} documents sent for signing.", Data = documentIds };
    }

    private static ResponseType NoTemplateRoles()
    {
        return new ResponseType { StatusCode = 404, Message = "No template with recipient roles found." };
    }

    private IQueryable<string> RolesQuery(int templateId)
    {
        // Returns the labels of the template's assignees, excluding null and "Me", one entry per
        // label. Labels are ordered by the lowest Indexing among their assignees; for example,
        // Buyer at 1 and 3 with Seller at 2 gives Buyer, Seller. The result is empty when the id
        // is not a Template document.
        return _dbContext.Assignees
            .Where(a => a.DocumentId == templateId && a.Label != null && a.Label != "Me"
                && _dbContext.Documents.Any(d => d.Id == templateId && d.Type == DocumentType.Template))
            .GroupBy(a => a.Label!)
            .OrderBy(g => g.Min(a => a.Indexing))
            .Select(g => g.Key);
    }
}
