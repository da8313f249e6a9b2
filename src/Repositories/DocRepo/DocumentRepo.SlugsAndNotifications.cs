/*
 * Stamps a document ID line onto stored PDF files and emails assignees about a new document.
 * WriteSlugOnFiles takes each file row, downloads it through a signed storage URL into an
 * in-memory form file, and hands its bytes to WriteTextOnPdfBeforeCreating, which writes a stamped
 * copy to a temp path. That path is read back into a form file, uploaded, and written onto the
 * row. NotifyAssignees marks each listed assignee Notified and mails them a template that lists
 * every assignee on the document. Both methods open their own DI scope and take a database context
 * from it, disposed when the method ends.
 */
using System.Linq.Expressions;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO;
using e_signature_dotnet.DTO.Documents;
using e_signature_dotnet.Models;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.src.Configurations.Enums;
using Microsoft.AspNetCore.Http;
using e_signature_dotnet.src;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.src.Utils;
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.src.DTO.ViewDtos;

namespace e_signature_dotnet.Repositories.DocRepo;

public partial class DocumentRepo : IDocumentRepo
{
    /// <summary>
    /// Does nothing when assigneeCount is above zero, so only documents without assignees are
    /// stamped; every error is logged and swallowed, so the caller never sees a failure.
    /// </summary>
    public async Task WriteSlugOnFiles(List<int> fileIds, int assigneeCount, Guid? slug)
    {
        try
        {
            if (assigneeCount > 0) return;

            using var scope = _serviceProvider.CreateScope();
            await using var ctx = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            var files = await ctx.Files.Where(f => fileIds.Contains(f.Id)).ToListAsync();

            // An empty match means no download, upload or save happens.
            if (files.Count == 0) return;
            foreach (var f in files)
            {
                var filePath = await _googleStorage.GenerateSignedUrl(f.SignedFileContent, 30, false);
                //create an IFormFile from it.
                var iFormFile = await ConvertUrlToIFormFileAsync(filePath);
                //Write on pdf before creating doc and overlays.
                var path = await WriteTextOnPdfBeforeCreating(ConvertIFormFileToBytes(iFormFile), slug);

                //Convert the file path to IformFile and upload to GCloud.
                iFormFile = ConvertFilePathToIFormFile(path);
                // The stamped copy goes to the storage folder named by the FilePaths:Files
                // setting.
                var GCFilePath = _configuration["FilePaths:Files"];

                var fileResponse = new FileUploadResponseType();
                fileResponse = await _uploadFileService.UploadFile(GCFilePath, iFormFile);

                // The row now points at the stamped upload, replacing its earlier stored path.
                f.SignedFileContent = fileResponse.FilePath;
                ctx.Files.Update(f);
            }

            // One save after the loop, so an exception on any file leaves every row unchanged,
            // even though files uploaded before it stay in storage.
            await ctx.SaveChangesAsync();
        }
        catch (Exception e)
        {
            _logger.LogError("Error while executing WriteSlugOnFilesMethod.");
            _logger.LogError(e.Message);
        }
    }

    /// <summary>
    /// Copies the PDF to a new random .pdf in the temp folder, with "EzSignDocu Doc ID: " plus the
    /// slug on every page, and returns that path, or null after logging any error; a null slug
    /// prints only the label.
    /// </summary>
    public async Task<string> WriteTextOnPdfBeforeCreating(byte[] pdfFileBytes, Guid? pdfSlug)
    {
        var tempPath = Path.GetTempPath();
        var tempFileName = Path.GetRandomFileName();
        var tempFilePath = Path.Combine(tempPath, tempFileName + ".pdf");

        try
        {
            using var client = new HttpClient();
            using var inputPdfStream = new MemoryStream(pdfFileBytes);

            // The stamper writes its output into this stream; FileMode.Create would overwrite an
            // existing file, but the random name avoids reuse.
            await using var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write);
            var pdfReader = new iTextSharp.text.pdf.PdfReader(inputPdfStream);
            var pdfStamper = new iTextSharp.text.pdf.PdfStamper(pdfReader, fileStream);
            var baseFont =
                iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.TIMES_ROMAN,
                    iTextSharp.text.pdf.BaseFont.CP1252, false);

            // iText numbers pages from 1, so the loop covers 1 through NumberOfPages inclusive.
            for (var currentPageNumber = 1; currentPageNumber <= pdfReader.NumberOfPages; currentPageNumber++)
            {
                if (currentPageNumber >= 1 && currentPageNumber <= pdfReader.NumberOfPages)
                {
                    var pdfContentByte = pdfStamper.GetOverContent(currentPageNumber);
                    float spacing = -40;

                    var pageHeight = pdfReader.GetPageSize(currentPageNumber).Height;
                    var rightX = pdfReader.GetPageSize(currentPageNumber).Width;
                    // Worked out, bottomY is height minus 15, for example 777 on a 792-point page.
                    var bottomY = (float)(pdfReader.GetPageSize(currentPageNumber).Height - 10) + -95;
                    var leftX = (float)5;
                    bottomY = bottomY + 90;

                    var ct = new iTextSharp.text.pdf.ColumnText(pdfContentByte);
                    // Set the column position and size
                    ct.SetSimpleColumn(20, bottomY, 420, 50);
                    var baseFonts = iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.TIMES_ROMAN,
                        iTextSharp.text.pdf.BaseFont.CP1252, false);

                    // Set the font size and type
                    var font = new iTextSharp.text.Font(baseFonts, 10);

                    // Add the words to the column
                    ct.AddText(new iTextSharp.text.Phrase("EzSignDocu Doc ID: " + pdfSlug.ToString(), font));

                    // Add the column to the PDF
                    ct.Go();
                }
            }

            // Closing the stamper finishes writing the stamped PDF to the temp file; the returned
            // path would point at an incomplete file without it.
            pdfStamper.Close();
            pdfReader.Close();


            return tempFilePath;
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message);
            return null;
        }
    }

    /// <summary>
    /// Builds a path with the same naming scheme as WriteTextOnPdfBeforeCreating but creates no
    /// file.
    /// </summary>
    public string GetRandomTempFilePath()
    {
        var tempPath = Path.GetTempPath();
        var tempFileName = Path.GetRandomFileName();
        return Path.Combine(tempPath, tempFileName + ".pdf");
    }

    /// <summary>
    /// Loads the whole file into memory and uses its file name as both form field name and file
    /// name; the content type is set to PDF whatever the file holds.
    /// </summary>
    public IFormFile ConvertFilePathToIFormFile(string filePath)
    {
        byte[] fileBytes = System.IO.File.ReadAllBytes(filePath);
        string fileName = Path.GetFileName(filePath);

        var file = new FormFile(new MemoryStream(fileBytes), 0, fileBytes.Length, fileName, fileName)
        {
            Headers = new HeaderDictionary(),
            ContentType = "application/pdf" // Set the content type of the file if known
        };
        return file;
    }

    /// <summary>
    /// Copies the full form file stream into a new byte array.
    /// </summary>
    public byte[] ConvertIFormFileToBytes(IFormFile file)
    {
        using var ms = new MemoryStream();
        file.CopyTo(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Any non-success status throws HttpRequestException before the body is read.
    /// </summary>
    public async Task<byte[]> DownloadFileContentAsync(string fileUrl)
    {
        // Send a GET request to the file URL
        using var response = await _httpClient.GetAsync(fileUrl);
        response.EnsureSuccessStatusCode();
        // Read the response content as a byte array
        var fileContent = await response.Content.ReadAsByteArrayAsync();

        return fileContent;
    }

    public async Task<IFormFile> ConvertUrlToIFormFileAsync(string fileUrl)
    {
        try
        {
            // Download the file content from the URL
            var fileContent = await DownloadFileContentAsync(fileUrl);

            // Create the IFormFile
            var filename = Path.GetFileName(fileUrl);
            // The file name is the text after the last slash of the URL, so for a signed URL it
            // also carries the query string.
            var file = new FormFile(new MemoryStream(fileContent), 0, fileContent.Length,
                filename, filename)
            {
                Headers = new HeaderDictionary(),
                ContentType = "application/pdf" // Set the content type of the file if known
            };

            return file;
        }
        catch (Exception ex)
        {
            // Download and status errors are wrapped, so callers see InvalidOperationException
            // with the original as inner exception.
            throw new InvalidOperationException("Error converting URL to IFormFile: " + ex.Message, ex);
        }
    }

    public async Task NotifyAssignees(List<Assignee> assigneeToBeNotified, string documentName, string authUserName,
        string organizationName, int documentId, string currentUserName, string currentWorkspaceName, string orgLogo)
    {
        // Any exception is logged and rethrown, so a failed save or mail stops the remaining
        // assignees and reaches the caller.
        try
        {
            using var scope = _serviceProvider.CreateScope();
            await using var ctx = scope.ServiceProvider.GetRequiredService<DatabaseContext>();

            // Loaded once, with query filters applied; each email lists all of these assignees,
            // the addressee included.
            var assigneess = await ctx.Assignees.Where(query => query.DocumentId == documentId).ToListAsync();

            //loop every assignee to be notified.
            foreach (var assignee in assigneeToBeNotified)
            {
                // Query filters are ignored here, so an assignee hidden from the list above can
                // still be found, marked and mailed.
                var currentAssignee = await ctx.Assignees.IgnoreQueryFilters().Where(x => x.Id == assignee.Id)
                    .FirstOrDefaultAsync();

                // An id with no matching row is skipped without an error.
                if (currentAssignee != null)
                {
                    //update the assignee for changes if there's any
                    currentAssignee.Status = AssigneeStatus.Notified;
                    ctx.Assignees.Update(currentAssignee);
                    // Saving per assignee before mailing means statuses saved for earlier
                    // assignees stay saved if a later save or mail fails.
                    await ctx.SaveChangesAsync();

                    //function to send email to others 
                    var recipients = new List<NewRecipientDto>();
                    // Names are joined as first name, space, last name.
                    foreach (var iter in assigneess)
                    {
                        var recipient = new NewRecipientDto
                        {
                            Name = iter.FirstName + " " + iter.LastName,
                            Email = iter.Email
                        };
                        recipients.Add(recipient);
                    }

                    var htmlBody = NotifyRecipientTemplate.GetTemplate(organizationName, documentName, recipients,
                        currentUserName, currentWorkspaceName, orgLogo);

                    //send mail to the given email assignee email
                    await _mailSender.SendEmail(currentAssignee.Email, "New Document Initiated", htmlBody);
                }
            }
        }
        catch (DbUpdateException e)
        {
            // Caught before the general handler because DbUpdateException is the more specific
            // type, so save failures get their own log line.
            _logger.LogError("Error while saving assignee in NotifyAssignees.");
            _logger.LogError(e.Message);
            throw;
        }
        catch (Exception e)
        {
            _logger.LogError("Error while executing NotifyAssignees.");
            _logger.LogError(e.Message);
            throw;
        }
    }
}
