/*
 * Turns signing data into finished PDFs stored in Google Cloud Storage and mails finished copies
 * to a document's recipients. ProcessDocument loads files with their overlays and links.
 * WriteTextOnPdf downloads each source PDF and stamps text, dates, signature images, checkbox
 * images and link text into a temp file. SaveFinalizedCaseToServer uploads that temp file, deletes
 * it, and returns the stored path or the string "false". CreateInitiatedDocument then merges a
 * document's stamped files into one PDF and records its path, and SendMannualInitiatedDocument
 * mails a manually uploaded PDF to the assignees who should get a copy. Work is split between the
 * injected DatabaseContext and separate contexts taken from fresh service scopes.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Utils.ConifgOptions;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.Mails;
using iTextSharp.text.pdf;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using OverlayTypes = e_signature_dotnet.src.Configurations.Enums.OverlayTypes;
using File = e_signature_dotnet.Models.File;
using Signature = e_signature_dotnet.Models.Signature;
using Font = iTextSharp.text.Font;
using iTextSharp.text;
using Microsoft.EntityFrameworkCore.Query;
using e_signature_dotnet.Models;
using e_signature_dotnet.SignalRChatHub;
using e_signature_dotnet.src.Services.Documents;
using e_signature_dotnet.src.Services.NotificationServices;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Options;


namespace e_signature_dotnet.Repositories.DocRepo
{
    public partial class DocumentRepo : IDocumentRepo
    {
        /// <summary>
        /// Injected context. CreateInitiatedDocument and SendMannualInitiatedDocument read through
        /// it, while ProcessDocument and the mailing step write through their own scoped contexts.
        /// </summary>
        private readonly DatabaseContext _dbContext;
        private readonly IGoogleStorage _googleStorage;
        private readonly GCSConfigOptions _options;
        /// <summary>
        /// Source of new DI scopes. Each scope yields a separate DatabaseContext, whose changes are
        /// saved independently of _dbContext.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Created here rather than injected. SendMannualInitiatedDocument replaces
        /// {{organizationName}} and {{documentName}} in its output after calling GetTemplate.
        /// </summary>
        private readonly DocInitiatedTemplate _docInitiatedTemplate = new DocInitiatedTemplate();
        private readonly IMailSender _mailSender;
        private readonly ILogger<DocumentRepo> _logger;
        private readonly IConfiguration _configuration;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IUploadFileService _uploadFileService;
        private readonly HttpClient _httpClient = new HttpClient();
        private readonly IJwtToken _jwtToken;
        private readonly IHubContext<ChatHub> _hubContext;
        private readonly ITimezoneHelper _timezoneHelper;
        private readonly IDocuments _documents;
        private readonly NotificationHelper _notificationHelper;

        public DocumentRepo(DatabaseContext dbContext, IGoogleStorage googleStorage, IOptions<GCSConfigOptions> options, IServiceProvider serviceProvider, IMailSender mailSender, ILogger<DocumentRepo> logger, IConfiguration configuration, IWebHostEnvironment webHostEnvironment, IUploadFileService uploadFileService, IJwtToken jwtToken, IHubContext<ChatHub> hubContext, ITimezoneHelper timezoneHelper, IDocuments documents, NotificationHelper notificationHelper)
        {
            _dbContext = dbContext;
            _googleStorage = googleStorage;
            // Options are read once here, so the bucket name used for logo copies stays fixed for
            // this instance's lifetime.
            _options = options.Value;
            _serviceProvider = serviceProvider;
            _mailSender = mailSender;
            _logger = logger;
            _configuration = configuration;
            _webHostEnvironment = webHostEnvironment;
            _uploadFileService = uploadFileService;
            _jwtToken = jwtToken;
            _hubContext = hubContext;
            _timezoneHelper = timezoneHelper;
            _documents = documents;
            _notificationHelper = notificationHelper;
        }

        /// <summary>
        /// Mails the manually uploaded PDF of docId to its assignees marked ReceiveInitiatedCopy.
        /// The recipients listed in the email body come from every assignee whose DocumentId equals
        /// documentId, a separate parameter, so both ids must point to the intended document for
        /// the list and the mailing to agree. Any failure, including a missing document, is caught
        /// and only logged, so callers never see an exception.
        /// </summary>
        public async Task SendMannualInitiatedDocument(int docId, string organizationName, string fromUserName, string fromWorkspaceName, int documentId)
        {
            try
            {
                // 1. Get doc
                var document = await _dbContext.Documents
                    .Include(x => x.Assignees)
                    .Include(x => x.Workspace)
                        .ThenInclude(x => x.Organization)
                    .Where(x => x.Id == docId).FirstOrDefaultAsync();

                // Only assignees authorised to receive the initiated copy get mail and a status
                // change. If there are none, the whole block below is skipped and nothing is saved
                // or sent.
                List<Assignee> assigneess = document.Assignees.Where(x => x.Authorization == FileAuthorizationType.ReceiveInitiatedCopy).ToList();

                var allDocAssignees = await _dbContext.Assignees.Where((query) => query.DocumentId == documentId)
                .ToListAsync();

                // Null-propagation keeps a document without a workspace or organization from
                // throwing here. Both values then fall back to an empty string.
                string orgLogo = document?.Workspace?.Organization?.Logo ?? "";
                string workSpaceEmail = document?.Workspace?.Email ?? "";

                if (!string.IsNullOrEmpty(orgLogo))
                {
                    // The logo is copied to the public bucket under the same object name, and the
                    // returned public path replaces the stored one so the email can show the
                    // image. An empty logo skips the copy, and the template receives an empty
                    // string.
                    var fileUploadResponse = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgLogo, orgLogo);
                    orgLogo = fileUploadResponse.FilePath;
                }
                if (assigneess.Count != 0)
                {
                    // A fresh scoped context does the writes. The assignee entities were loaded by
                    // _dbContext, and UpdateRange attaches them to this context as modified so
                    // their new status is saved.
                    using var scope = _serviceProvider.CreateScope();
                    using var ctx = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
                    // Status is saved before any email goes out, so if sending fails later these
                    // assignees still read CopySent.
                    assigneess.ForEach(x => { x.Status = AssigneeStatus.CopySent; });
                    ctx.Assignees.UpdateRange(assigneess);
                    await ctx.SaveChangesAsync();

                    // One history row per mailed assignee. Names are HTML-encoded in the message
                    // because it is stored as markup with bold tags, while the plain Name field
                    // stays unencoded.
                    foreach (var assignee in assigneess.Select(assignee => new DocumentHistory
                             {
                                 DocumentId = document.Id,
                                 Name = assignee.FirstName + " " + assignee.LastName,
                                 status = DocumentHistoryStatus.CopyReceived,
                                 message = $"<b>{System.Net.WebUtility.HtmlEncode(assignee.FirstName)} {System.Net.WebUtility.HtmlEncode(assignee.LastName)}</b> has received an mannual finalized copy via email",
                                 CreatedAt = DateTime.UtcNow
                             }))
                    {
                        ctx.DocumentHistories.Add(assignee);
                    }
                    await ctx.SaveChangesAsync();

                    // Recipient list for the template body. It is built from all assignees of
                    // documentId, not only those being mailed.
                    List<NewRecipientDto> allRecipients = new List<NewRecipientDto>();
                     foreach (var item in allDocAssignees)
                    {
                        var recipientDto = new NewRecipientDto();
                        recipientDto.Name = item.FirstName + " " + item.LastName;
                        recipientDto.Email = item.Email;
                        allRecipients.Add(recipientDto);
                    }
                     string initiatedTempalte = _docInitiatedTemplate.GetTemplate(organizationName, document.Title, allRecipients, fromUserName, fromWorkspaceName, orgLogo, workSpaceEmail);
                    initiatedTempalte = initiatedTempalte.Replace("{{organizationName}}", organizationName ?? "");
                    initiatedTempalte = initiatedTempalte.Replace("{{documentName}}", document.Title);

                    // A signed URL with lifetime argument 30 is generated for the manually
                    // uploaded file and passed to GetPdfBytes, which reads the PDF from it. The
                    // same bytes are attached to every email.
                    byte[] pdfBytes = GetPdfBytes(await _googleStorage.GenerateSignedUrl(document.MannualUploadedFile, 30));
                    foreach (var item in assigneess)
                    {
                        await _mailSender.SendEmail(item.Email, "Initiated Document: " + document.Title, initiatedTempalte, pdfBytes);
                    }

                    await ctx.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                // The first log line carries the document id as a structured value. The second
                // logs only the exception message, without the stack trace.
                _logger.LogError("Error while SendInitiatedDocument for the Document: {DocId}", docId);
                _logger.LogError(ex.Message);
            }
        }
        /// <summary>
        /// Copies every page of the PDF at filePath into a new in-memory PDF and returns its bytes.
        /// PdfCopy writes into outputStream, and the document must be closed before ToArray so the
        /// finished file, not a partial one, is captured. A source with N pages yields bytes
        /// holding the same N pages.
        /// </summary>
        public byte[] GetPdfBytes(string filePath)
        {
            using (var outputStream = new MemoryStream())
            {
                var outputDocument = new iTextSharp.text.Document();
                var writer = new PdfCopy(outputDocument, outputStream);
                outputDocument.Open();

                // Read each PDF file and add its pages to the output PDF file
                var reader = new PdfReader(filePath);
                // iTextSharp page numbers start at 1, so the loop runs from 1 to NumberOfPages
                // inclusive.
                for (int pageIndex = 1; pageIndex <= reader.NumberOfPages; pageIndex++)
                {
                    writer.AddPage(writer.GetImportedPage(reader, pageIndex));
                }

                outputDocument.Close();
                return outputStream.ToArray();
            }
        }
        /// <summary>
        /// Merges the signed versions of all files of document docId into one PDF, uploads it, and
        /// stores the returned path in document.InitiatedCopy. The document lookup and signed-URL
        /// generation run before the try, so their exceptions reach the caller. Failures during
        /// merging, upload or saving are only logged.
        /// </summary>
        public async Task CreateInitiatedDocument(int docId)
        {
            // 1. Get doc

            var document = await _dbContext.Documents
                .Include(x => x.Files)
                .Where(x => x.Id == docId).FirstOrDefaultAsync();

            List<string> filesList = new List<string>();
            foreach (var file in document.Files)
            {
                // SignedFileContent is skipped when it is null, empty or "false". "false" is what
                // SaveFinalizedCaseToServer returns on a failed upload and what ProcessDocument
                // then stores, so such files are left out of the merge. Example: files holding
                // "a.pdf", "false" and null produce a merge with one source.
                if (file.SignedFileContent != null && file.SignedFileContent != "" && file.SignedFileContent != "false")
                {
                    var filePath = await _googleStorage.GenerateSignedUrl(file.SignedFileContent, 30);
                    filesList.Add(filePath);
                }
            }

            // Storage folder for finalized uploads. ProcessDocument reads the same configuration
            // key.
            var finalizedPath = _configuration["FilePaths:Files"];
            try
            {
                // The merged output goes to a temporary file first because
                // SaveFinalizedCaseToServer uploads from a path and deletes that file afterwards.
                string outputPdfPath = GetRandomTempFilePath();

                using (var outputDocument = new FileStream(outputPdfPath, FileMode.Create))
                {
                    var outputPdfDocument = new iTextSharp.text.Document();

                    PdfCopy pdfCopy = new PdfCopy(outputPdfDocument, outputDocument);
                    outputPdfDocument.Open();

                    // Read each PDF file and add its pages to the output PDF file
                    var files = filesList.Select(pdfFile => new PdfReader(pdfFile));

                    foreach (var reader in files)
                    {
                        for (int pageIndex = 1; pageIndex <= reader.NumberOfPages; pageIndex++)
                        {
                            var page = pdfCopy.GetImportedPage(reader, pageIndex);
                            pdfCopy.AddPage(page);
                        }
                        // Each reader is closed once its pages have been copied.
                        reader.Close();
                    }

                    // Closing the iText document finishes the merged PDF inside the FileStream
                    // before the stream is disposed and before the temp file is uploaded.
                    outputPdfDocument.Close();
                }

                // The temp file is uploaded and then deleted. If the upload fails, the returned
                // value is "false", and that string is stored as InitiatedCopy.
                string finalizedFilePath = await SaveFinalizedCaseToServer(outputPdfPath, finalizedPath);

                document.InitiatedCopy = finalizedFilePath;

                // The document is tracked by _dbContext, so setting InitiatedCopy above is enough
                // for this save to write it.
                await _dbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while create Initiated Document for DocId: {DocId}", docId);
            }
        }

        /// <summary>
        /// For each file id, stamps the file's overlays and links onto its PDF, uploads the result,
        /// and records the upload path as SignedFileContent, all through a fresh scoped context.
        /// Files without overlays keep their current SignedFileContent, even if they have file
        /// links. Ids with no matching file are ignored.
        /// </summary>
        public async Task ProcessDocument(List<int> ids)
        {
            using var scope = _serviceProvider.CreateScope();
            using var ctx = scope.ServiceProvider.GetRequiredService<DatabaseContext>();

            // Overlays, their signatures and the file links are loaded eagerly because
            // WriteTextOnPdf reads them. Loading the overlays also lets EF Core fill each
            // overlay's File navigation, which WriteTextOnPdf uses to find the source PDF.
            List<File> files = await ctx.Files
                .Include(file => file.Overlays)
                .ThenInclude(file => file.Signature)
                .Include(query => query.FileLinks)
                .Where(file => ids.Contains(file.Id))
                .ToListAsync();

            foreach (var file in files)
            {
                if (file.Overlays.Count > 0)
                {
                    var finalizedPath = _configuration["FilePaths:Files"];
                    // The Count check guarantees that overlays.First() in WriteTextOnPdf has an
                    // element. If stamping fails, it returns null, the upload step then fails, and
                    // "false" is stored as SignedFileContent.
                    var finalFileName = await WriteTextOnPdf(file.Overlays, file.FileLinks);

                    var finalizedFilePath = await SaveFinalizedCaseToServer(finalFileName, finalizedPath);

                    file.SignedFileContent = finalizedFilePath;
                }
            }

            // All loaded files are marked modified, including unchanged ones, so every listed row
            // is written in one save.
            ctx.Files.UpdateRange(files);
            await ctx.SaveChangesAsync();
        }

        /// <summary>
        /// Downloads the PDF of the first overlay's File, stamps each overlay onto its page, then
        /// writes every file link, and returns the path of a random .pdf in the temp folder.
        /// Positions are measured from the page top, while PDF space starts at the bottom, so each
        /// y is derived from the page height. Any exception, including a null fileLinks, is logged
        /// and produces a null return. The caller must dispose of the temp file.
        /// </summary>
        public async Task<string> WriteTextOnPdf(ICollection<Overlay> overlays, ICollection<FileLink>? fileLinks)
        {
            string tempPath = Path.GetTempPath();
            string fileName = Path.GetRandomFileName();
            string outputPdfPath = Path.Combine(tempPath, fileName + ".pdf");
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // Only the first overlay's File.FileContent decides which PDF is downloaded,
                    // so all overlays passed in are drawn onto that one document.
                    var byteArrayContent = await httpClient.GetByteArrayAsync(await _googleStorage.GenerateSignedUrl(overlays.First().File.FileContent, 30));

                    using (var inputPdfStream = new MemoryStream(byteArrayContent))
                    using (var outputPdfStream = new FileStream(outputPdfPath, FileMode.Create, FileAccess.Write))
                    {
                        var reader = new iTextSharp.text.pdf.PdfReader(inputPdfStream);
                        var stamper = new iTextSharp.text.pdf.PdfStamper(reader, outputPdfStream);
                        // Times Roman in Cp1252, not embedded. This instance draws dates, while
                        // text and links create their own identical fonts.
                        var font = iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.TIMES_ROMAN, "Cp1252", false);

                        foreach (var overlay in overlays)
                        {
                            // Overlays whose page number falls outside 1 to NumberOfPages are
                            // skipped without failing the whole file.
                            if (overlay.PageNo >= 1 && overlay.PageNo <= reader.NumberOfPages)
                            {
                                // GetOverContent draws above the existing page content, so stamps
                                // cover whatever lies beneath them.
                                var content = stamper.GetOverContent(overlay.PageNo);
                                // Set the position and size of the TextField
                                float subtractFromX = -40;
                                float pageHegiht = reader.GetPageSize(overlay.PageNo).Height;
                                float pageWidth = reader.GetPageSize(overlay.PageNo).Width;
                                float xCoordinate = (float)overlay.PositionX;
                                // The base y converts the top-based PositionY into PDF space with
                                // a fixed 95-point offset, which each branch below adjusts.
                                // Example: a 792-high page and PositionY 100 give 792 - 100 - 95 =
                                // 597.
                                float yCoordinate = reader.GetPageSize(overlay.PageNo).Height - (float)overlay.PositionY - 95;
                                float additionalPadding = 5;

                                if (overlay.OverlayType == OverlayTypes.IsText)
                                {
                                    if (overlay.OverlayText != null)
                                    {
                                        // Text overlays end up 5 points below the top-based
                                        // position. In the example, 597 + 90 = 687, so the column
                                        // below starts from y 697 and x PositionX + 3.
                                        yCoordinate += 90;
                                        float overlayWidth = (float)overlay.Width;
                                        float overlayHeight = (float)overlay.Height;

                                        var columnText = new iTextSharp.text.pdf.ColumnText(content);
                                        // The column spans x from PositionX + 3 to PositionX +
                                        // Width, and vertically between y + 10 and the raw overlay
                                        // Height value. ColumnText lays the 9-point text out
                                        // within that area, starting from the upper bound.
                                        columnText.SetSimpleColumn(xCoordinate + 3, yCoordinate + 10, xCoordinate + overlayWidth, overlayHeight);

                                        var font1 = iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.TIMES_ROMAN, "Cp1252", false);
                                        var textFont = new iTextSharp.text.Font(font1, 9);
                                        columnText.AddText(new iTextSharp.text.Phrase(overlay.OverlayText, textFont));
                                        columnText.Go();

                                    }

                                }
                                else if (overlay.OverlayType == OverlayTypes.IsDate)
                                {
                                    if (overlay.OverlayDate != null)
                                    {
                                        // Dates sit 12 points below the top-based position: 597 +
                                        // 83 = 680 in the example, and that value is the text
                                        // baseline.
                                        yCoordinate += 50 + 30 + 3;
                                        // The format gives a two-digit day, a comma, the
                                        // abbreviated month name and a four-digit year, using the
                                        // current culture's month names.
                                        string textToWrite = overlay.OverlayDate.Value.ToString("dd, MMM yyyy");
                                        float textWidth = font.GetWidthPoint(textToWrite, 12);
                                        content.BeginText();
                                        // Drawn at 9 points, starting 2 points right of PositionX.
                                        content.SetFontAndSize(font, 9);
                                        content.SetTextMatrix(xCoordinate + 2, yCoordinate);
                                        content.ShowText(textToWrite);
                                        content.EndText();
                                    }
                                }
                                else if (overlay.OverlayType == OverlayTypes.IsSignature)
                                {
                                    if (overlay.Signature != null)
                                    {
                                        // The signature image is downloaded over HTTP from a fresh
                                        // signed URL, once per signature overlay.
                                        var imageUrl = await _googleStorage.GenerateSignedUrl(overlay.Signature.Image, 30);
                                        byte[] imageBytes;
                                        using (var http = new HttpClient())
                                        {
                                            imageBytes = await http.GetByteArrayAsync(imageUrl);
                                        }

                                        if (imageBytes != null && imageBytes.Length > 0)
                                        {
                                            iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(imageBytes);

                                            float overlayWidth = (float)overlay.Width;
                                            float overlayHeight = (float)overlay.Height;
                                            // The net y is pageHeight - PositionY - Height, the
                                            // image's lower edge, so its top edge lands exactly at
                                            // PositionY from the page top. Example: 792 - 100 - 30
                                            // = 662, with the top at 692.
                                            yCoordinate -= (float)overlay.Height;
                                            yCoordinate += 95;

                                            // Set the image size and position based on the calculated coordinates
                                            image.ScaleAbsolute(overlayWidth, overlayHeight);
                                            image.SetAbsolutePosition(xCoordinate, yCoordinate);
                                            content.AddImage(image);
                                        }
                                        else
                                        {
                                            _logger.LogInformation("Failed to fetch the signature image: For overlay with ID: {OverlayId}", overlay.Id);

                                        }

                                    }
                                }
                                else
                                {
                                    // Any other overlay type is drawn as a checkbox. IsChecked
                                    // equal to true picks tick-approved.png, any other value that
                                    // is not false picks unchecked.png, and false draws nothing.
                                    if (overlay.IsChecked != false)
                                    {
                                        var rootPath = _webHostEnvironment.WebRootPath;
                                        var imageName = overlay.IsChecked == true ? "tick-approved.png" : "unchecked.png";
                                        // Images come from the images folder under the web root. A
                                        // missing file is logged, and that checkbox is skipped.
                                        var filePath = Path.Combine(rootPath, "images", imageName);
                                        if (System.IO.File.Exists(filePath))
                                        {
                                            byte[] imageBytes = System.IO.File.ReadAllBytes(filePath);

                                            if (imageBytes != null && imageBytes.Length > 0)
                                            {
                                                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(imageBytes);

                                                // The image is drawn 15 points smaller than the
                                                // overlay box in both directions and shifted 5
                                                // points to the right.
                                                float overlayWidth = (float)overlay.Width - 15;
                                                float overlayHeight = (float)overlay.Height - 15;

                                                // The lower edge ends up 34 points below the
                                                // top-based position: 597 + 61 = 658 in the example.
                                                yCoordinate += 32 + 25 + 4;
                                                // Set the image size and position based on the calculated coordinates
                                                image.ScaleAbsolute(overlayWidth, overlayHeight);
                                                image.SetAbsolutePosition(xCoordinate + 5, yCoordinate);
                                                content.AddImage(image);
                                            }
                                            else
                                            {
                                                _logger.LogInformation("Failed to read the checkbox (checked image) file for overlay: {OverlayId}", overlay.Id);
                                            }
                                        }
                                        else
                                        {
                                            _logger.LogInformation("Image file doesnt exists on the server directory for the checkbox: {OverlayId}", overlay.Id);

                                        }

                                    }
                                }
                            }
                        }

                        // Links are written after all overlays, on the same stamper, in blue
                        // 10-point text with an underline.
                        foreach (var fileLink in fileLinks)
                        {
                            PdfContentByte content = stamper.GetOverContent(fileLink.PageNo);
                            int fontSize = 10;
                            float subtractFromX = -40;
                            float subtractFromY = -95;
                            float pageHeight = reader.GetPageSize(fileLink.PageNo).Height;
                            float pageWidth = reader.GetPageSize(fileLink.PageNo).Width;
                            float xCoordinate = (float)fileLink.Left;
                            // After the container offset, y resolves to pageHeight - Top - 5.
                            // Example: Top 200 on a 792 page gives 792 - 200 - 95 + 90 = 587.
                            float yCoordinate = pageHeight - (float)fileLink.Top + subtractFromY;
                            float additionalPadding = 5;
                            int sizeOfContainer = 90;

                            yCoordinate += sizeOfContainer;

                            BaseFont linkFont = BaseFont.CreateFont(BaseFont.TIMES_ROMAN, "Cp1252", false);
                            Font fontLink = new Font(linkFont, fontSize, Font.NORMAL, BaseColor.Blue);

                            float linkWidth = linkFont.GetWidthPoint(fileLink.Link, fontSize);
                            // The column is just wide enough for the link text plus 5 points, and
                            // about one line tall. A 10-point font gives a height of 12, so with
                            // padding the column spans 587 to 604 in the example.
                            float linkHeight = fontLink.CalculatedSize + 2;

                            ColumnText columnText = new ColumnText(content);
                            columnText.SetSimpleColumn(
                                xCoordinate,
                                yCoordinate,
                                xCoordinate + linkWidth + additionalPadding,
                                yCoordinate + linkHeight + additionalPadding
                            );
                            Chunk chunk = new Chunk(fileLink.Link, fontLink);
                            // The underline is 0.5 points thick and sits 1.5 points below the
                            // baseline. The link is rendered as text only; no clickable annotation
                            // is added here.
                            chunk.SetUnderline(0.5f, -1.5f);
                            Phrase phrase = new Phrase(chunk);

                            columnText.AddText(phrase);
                            columnText.Go();


                        }
                        // Closing the stamper writes the stamped PDF into the output FileStream.
                        // It must happen before the return so the file is complete when the caller
                        // uploads it.
                        stamper.Close();
                        reader.Close();

                        return outputPdfPath;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogInformation("An exception occurred while finalizing the document: (Inside WriteTextOnPDF)");
                _logger.LogError(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Follows the same download-and-stamp flow as WriteTextOnPdf, but only for file links,
        /// starting from the given storage path rather than an overlay's file. Links are drawn in
        /// blue at 9 points without an underline, inside a column laid out like the text overlays.
        /// Returns the temp PDF path, or null after logging on any error, including a null
        /// fileLinks.
        /// </summary>
        public async Task<string> WriteCustomLinkOnPdf(string fileContent, ICollection<FileLink>? fileLinks)
        {
            string tempPath = Path.GetTempPath();
            string fileName = Path.GetRandomFileName();
            string outputPdfPath = Path.Combine(tempPath, fileName + ".pdf");
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    var url = await _googleStorage.GenerateSignedUrl(fileContent, 30);
                    var byteArrayContent = await httpClient.GetByteArrayAsync(url);

                    using (var inputPdfStream = new MemoryStream(byteArrayContent))
                    using (var outputPdfStream = new FileStream(outputPdfPath, FileMode.Create, FileAccess.Write))
                    {
                        var reader = new iTextSharp.text.pdf.PdfReader(inputPdfStream);
                        var stamper = new iTextSharp.text.pdf.PdfStamper(reader, outputPdfStream);
                        var font = iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.TIMES_ROMAN, "Cp1252", false);

                        foreach (var fileLink in fileLinks)
                        {

                            var content = stamper.GetOverContent(fileLink.PageNo);

                            // Set the position and size of the TextField
                            int fontSize = 9;
                            float subtractFromX = -40;
                            float subtractFromY = -95;
                            float pageHegiht = reader.GetPageSize(fileLink.PageNo).Height;
                            float pageWidth = reader.GetPageSize(fileLink.PageNo).Width;
                            float xCoordinate = (float)fileLink.Left;
                            // As in WriteTextOnPdf, y becomes pageHeight - Top - 5 after the
                            // container offset: Top 200 on a 792 page gives 587.
                            float yCoordinate = reader.GetPageSize(fileLink.PageNo).Height - (float)fileLink.Top + subtractFromY;

                            float additionalPadding = 5;
                            int sizeOfContainer = 90;
                            // Calculate the position of the text relative to the top of the page
                            yCoordinate += sizeOfContainer;
                            float signWidth = (float)fileLink.Width;
                            float signHeight = (float)fileLink.Height;
                            var columnText = new iTextSharp.text.pdf.ColumnText(content);
                            // The column spans x from Left + 3 to Left + Width, and vertically
                            // between y + 10 and the raw Height value. With the example and a
                            // Height of 20, that is between 20 and 597.
                            columnText.SetSimpleColumn(xCoordinate + 3,
                                                       yCoordinate + 10,
                                                       xCoordinate + signWidth,
                                                       signHeight);

                            var font1 = iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.TIMES_ROMAN, "Cp1252", false);
                            var textFont = new iTextSharp.text.Font(font1, fontSize, Font.NORMAL, BaseColor.Blue);
                            Chunk chunk = new Chunk(fileLink.Link, textFont);
                            columnText.AddText(new iTextSharp.text.Phrase(chunk));
                            columnText.Go();
                        }
                        stamper.Close();
                        reader.Close();

                        return outputPdfPath;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogInformation("An exception occurred while finalizing the document: (Inside WriteTextOnPDF)");
                _logger.LogError(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Uploads the PDF at tempFilePath to finalizedPath under the name "Signed-" plus its file
        /// name, and returns finalizedPath + "/" + that name. Example: a temp file ab12cd.pdf and
        /// folder out give "out/Signed-ab12cd.pdf". Any failure, including a null or missing path,
        /// returns the string "false", which callers store as is. The finally block deletes the
        /// temp file whether or not the upload succeeded.
        /// </summary>
        public async Task<string> SaveFinalizedCaseToServer(string tempFilePath, string finalizedPath)
        {
            try
            {

                using (var fileStream = new FileStream(tempFilePath, FileMode.Open, FileAccess.ReadWrite))
                {
                    // Wraps the open stream as an IFormFile so the upload call can take it. The
                    // using block keeps the stream open until UploadFile completes.
                    IFormFile formFile = new FormFile(fileStream, 0, fileStream.Length, "Cover Template", Path.GetFileName(tempFilePath))
                    {
                        Headers = new HeaderDictionary(),
                        ContentType = "application/pdf"
                    };

                    string finalizedFileName = "Signed-" + formFile.FileName;

                    await _googleStorage.UploadFile(finalizedPath, formFile, finalizedFileName);

                    // The using block disposes the stream before finally runs, so the file is
                    // closed by the time it is deleted.
                    return finalizedPath + "/" + finalizedFileName;
                }
            }
            catch (Exception)
            {
                // The exception is swallowed without logging. "false" is the marker that
                // CreateInitiatedDocument later filters out of SignedFileContent.
                return "false";
            }
            finally
            {
                // Clean up the temporary file
                if (System.IO.File.Exists(tempFilePath))
                {
                    System.IO.File.Delete(tempFilePath);
                }
            }
        }
    }
}
