/*
 * Stamps overlay values onto a stored PDF, records a signature on an overlay, and duplicates a
 * template document, all as members of a partial controller class. WriteTextOnPdf downloads the
 * PDF through a signed storage URL and draws text, dates, signature images and checkbox images at
 * converted coordinates into a temporary file. UpsertOverlaySignature either attaches an existing
 * signature or uploads a new image, then saves the overlay and logs an Activity. Duplicate copies
 * a template's settings, assignees, files, links, overlays, attachments and history inside one
 * database transaction. The methods share the injected DatabaseContext, take the caller's id from
 * the JWT, and use the Google storage service for signed URLs.
 */
using AutoMapper;
using System.Text.Json;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using iTextSharp.text.pdf;
using e_signature_dotnet.Utils.ObjectStorage;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using MimeKit;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Utils.ConifgOptions;
using Microsoft.Extensions.Options;
using Hangfire;
using iTextSharp.text;
using e_signature_dotnet.src.Utils.GoogleStorage;
using System.Net.Http;
using System;
using e_signature_dotnet.src.Services.NotificationServices;
using e_signature_dotnet.SignalRChatHub;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using Microsoft.AspNetCore.SignalR;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Models;
using File = e_signature_dotnet.Models.File;
using System.Security.Cryptography;
using e_signature_dotnet.src.Configurations;
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        private readonly DatabaseContext _dbContext;
        private readonly IConfiguration _configuration;
        private readonly IMapper _mapper;
        private readonly IUploadFileService _uploadFileService;
        private readonly IJwtToken _jwtToken;
        private readonly IMailSender _mailSender;
        private readonly IObjectStorageService _objectStorageService;
        private readonly IWebHostEnvironment _webHostEnvironment;
        /// <summary>
        /// Holds the injected context options; unlike the other fields it is not readonly.
        /// </summary>
        private DbContextOptions<DatabaseContext> _dbContextOptions;
        /// <summary>
        /// Receives the same IWebHostEnvironment service as _webHostEnvironment; WriteTextOnPdf
        /// reads WebRootPath from _webHostEnvironment.
        /// </summary>
        private readonly IWebHostEnvironment _environment;
        private readonly IServiceProvider _serviceProvider;
        private readonly IGoogleStorage _googleStorage;
        /// <summary>
        /// Created in the constructor, while the methods shown here each open their own HttpClient
        /// for downloads.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ILogger<Documents> _logger;
        private readonly GCSConfigOptions _options;
        private readonly IHubContext<ChatHub> _hubContext;
        /// <summary>
        /// May be null after construction, so any code using it must check for null first.
        /// </summary>
        private readonly NotificationHelper _notificationHelper;
        private readonly e_signature_dotnet.Utils.ITimezoneHelper _timezoneHelper;

        /// <summary>
        /// Stores the injected services; only NotificationHelper is resolved by hand, so the class
        /// still constructs when that helper is not registered.
        /// </summary>
        public Documents(DatabaseContext dbContext, IMapper mapper, IConfiguration configuration, IUploadFileService uploadFileService, IJwtToken jwtToken, IMailSender mailSender, IObjectStorageService objectStorageService, IWebHostEnvironment webHostEnvironment, DbContextOptions<DatabaseContext> dbContextOptions, IServiceProvider serviceProvider, IWebHostEnvironment environment, IGoogleStorage googleStorage, ILogger<Documents> logger, IOptions<GCSConfigOptions> options, IHubContext<ChatHub> hubContext, e_signature_dotnet.Utils.ITimezoneHelper timezoneHelper)
        {
            _dbContext = dbContext;
            _configuration = configuration;
            _uploadFileService = uploadFileService;
            _mapper = mapper;
            _jwtToken = jwtToken;
            _mailSender = mailSender;
            _objectStorageService = objectStorageService;
            _webHostEnvironment = webHostEnvironment;
            _dbContextOptions = dbContextOptions;
            _serviceProvider = serviceProvider;
            _environment = environment;
            _googleStorage = googleStorage;
            _logger = logger;
            _httpClient = new HttpClient();
            _options = options.Value;
            _hubContext = hubContext;
            _timezoneHelper = timezoneHelper;
            
            // Get NotificationHelper from service provider if available
            try
            {
                // GetService returns null when NotificationHelper is not registered, and the catch
                // also leaves the field null if resolving it throws.
                _notificationHelper = serviceProvider.GetService<NotificationHelper>();
            }
            catch
            {
                _notificationHelper = null;
            }
        }
        /// <summary>
        /// Builds a new PDF from the file of the first overlay and returns the temporary file's
        /// path, or null if any step throws, including First() on an empty collection. The first
        /// overlay's File navigation must be loaded, and every overlay is drawn onto that one file.
        /// The temporary file is not deleted here.
        /// </summary>
        private async Task<string> WriteTextOnPdf(ICollection<e_signature_dotnet.Models.Overlay> overlays) {
            {
                // A random file name plus ".pdf" in the system temp folder, so concurrent calls
                // write to different files.
                string tempFolder = Path.GetTempPath();
                string tempFileName = Path.GetRandomFileName();
                string outputPdfPath = Path.Combine(tempFolder, $"{tempFileName}.pdf");

                try
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        // Stored PDFs are not read directly: a signed URL is generated with
                        // lifetime argument 30 and the bytes are fetched over HTTP.
                        var signedUrl = await _googleStorage.GenerateSignedUrl(overlays.First().File.FileContent, 30, false);
                        byte[] inputPdf = await httpClient.GetByteArrayAsync(signedUrl);

                        using (MemoryStream inputPdfStream = new MemoryStream(inputPdf))
                        using (FileStream outputPdfStream = new FileStream(outputPdfPath, FileMode.Create, FileAccess.Write))
                        {
                            // The stamper writes the changed PDF into outputPdfStream, and it only
                            // finishes that output when stamper.Close() runs below.
                            PdfReader reader = new PdfReader(inputPdfStream);
                            PdfStamper stamper = new PdfStamper(reader, outputPdfStream);
                            // This font is used only for the date branch; the text branch creates
                            // its own font.
                            BaseFont font = BaseFont.CreateFont(BaseFont.TIMES_ROMAN, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
                            foreach (var overlay in overlays)
                            {
                                // PDF pages are numbered from 1, and an overlay whose PageNo is
                                // outside 1..NumberOfPages is skipped with no message.
                                if (overlay.PageNo >= 1 && overlay.PageNo <= reader.NumberOfPages)
                                {
                                    PdfContentByte content = stamper.GetOverContent(overlay.PageNo);
                                    float addYcoordinate = -40;
                                    float extraValue = -95;
                                    var ch = reader.GetPageSize(overlay.PageNo).Height;
                                    var cw = reader.GetPageSize(overlay.PageNo).Width;
                                    float xCoordinate = (float)overlay.PositionX;

                                    // Flips the top-left screen origin into PDF space, where y
                                    // grows upward from the bottom, and applies a fixed offset of
                                    // -95. Example: page height 842, PositionY 100 gives 842 - 100
                                    // - 95 = 647. Each branch below then adds its own correction
                                    // to this base value.
                                    float yCoordinate = (float)reader.GetPageSize(overlay.PageNo).Height - (float)overlay.PositionY + extraValue;
                                    float height = 5;
                                    // A text overlay with null OverlayText falls through and draws
                                    // nothing.
                                    if (overlay.OverlayType == Configurations.Enums.OverlayTypes.IsText)
                                    {

                                        if (overlay.OverlayText != null)
                                        {

                                            float addTextHeight = 90;
                                            // Text ends at base + 90, so with the 647 example the
                                            // column starts from 737, which is page height -
                                            // PositionY - 5.
                                            yCoordinate += addTextHeight;
                                            float addWidth = (float)overlay.Width;
                                            float addHeight = (float)overlay.Height;

                                            ColumnText ct = new ColumnText(content);
                                            // Horizontally the column runs from x+3 to x+Width,
                                            // for example 53 to 170 when x=50 and Width=120.
                                            // Vertically it spans from y+10 to the overlay's raw
                                            // Height value, which is used here as a y coordinate.
                                            ct.SetSimpleColumn(xCoordinate + 3, yCoordinate + 10, xCoordinate + addWidth, addHeight);
                                            BaseFont bf = BaseFont.CreateFont(BaseFont.TIMES_ROMAN, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
                                            iTextSharp.text.Font font1 = new iTextSharp.text.Font(bf, 9);
                                            ct.AddText(new Phrase(overlay.OverlayText, font1));
                                            // Go() lays the phrase into the column and wraps it at
                                            // the column width; text that does not fit is not
                                            // drawn.
                                            ct.Go();
                                            continue;
                                        }
                                    }
                                    else if (overlay.OverlayType == Configurations.Enums.OverlayTypes.IsDate)
                                    {
                                        // A date overlay without a value draws nothing.
                                        if (overlay.OverlayDate.HasValue)
                                        {
                                            // Formats as day, comma, abbreviated month and
                                            // four-digit year, using the current culture for the
                                            // month name.
                                            string formattedDate = overlay.OverlayDate.Value.ToString("dd, MMM yyyy");
                                            float textWidth = font.GetWidthPoint(formattedDate, 12);

                                            float addTextHeight = 83;
                                            // Dates sit at base + 83, i.e. page height - PositionY
                                            // - 12, slightly lower than text overlays.
                                            yCoordinate += addTextHeight;
                                            content.BeginText();
                                            content.SetFontAndSize(font, 9);
                                            // The text matrix sets the baseline start, two points
                                            // to the right of the overlay's left edge.
                                            content.SetTextMatrix(xCoordinate + 2, yCoordinate);
                                            content.ShowText(formattedDate);
                                            content.EndText();
                                            continue;
                                        }
                                    }
                                    else if (overlay.OverlayType == Configurations.Enums.OverlayTypes.IsSignature)
                                    {
                                        // A signature overlay with no Signature loaded draws
                                        // nothing, but still ends the iteration through the
                                        // continue below.
                                        if (overlay.Signature != null)
                                        {

                                            // Signature.Image holds a storage object name, which
                                            // is turned into a signed URL so the image bytes can
                                            // be downloaded.
                                            var signUrl = await _googleStorage.GenerateSignedUrl(overlay.Signature.Image, 30, false);

                                            byte[] signatureBytes;
                                            string url1 = signUrl;
                                            using (HttpClient httpClient1 = new HttpClient())
                                            {
                                                var bytes = await httpClient1.GetByteArrayAsync(url1);
                                                signatureBytes = bytes;
                                            }

                                            if (signatureBytes != null && signatureBytes.Length > 0)
                                            {
                                                iTextSharp.text.Image signatureImage = iTextSharp.text.Image.GetInstance(signatureBytes);
                                                float signWidth = (float)overlay.Width;
                                                float signHeight = (float)overlay.Height;

                                                var addSignHeight = 95;
                                                // Images are placed by their bottom-left corner, so
                                                // the height is subtracted and the 95 offset is
                                                // added back. Example: height 842, PositionY 100,
                                                // Height 40 gives 647 - 40 + 95 = 702 = 842 - 100 -
                                                // 40, which puts the image's top edge exactly at
                                                // PositionY.
                                                yCoordinate -= (float)overlay.Height;
                                                yCoordinate += addSignHeight;
                                                // The image is stretched to the overlay's exact
                                                // width and height, with no aspect-ratio check.
                                                signatureImage.ScaleAbsolute(signWidth, signHeight);

                                                signatureImage.SetAbsolutePosition(xCoordinate, yCoordinate);

                                                content.AddImage(signatureImage);
                                            }
                                            else
                                            {
                                                // Only logged; the PDF is still produced without
                                                // this signature.
                                                System.Console.WriteLine("Failed to fetch the signature image from the server.");
                                            }
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        // Covers every other overlay type. IsChecked true draws
                                        // the tick image and null draws the unchecked image, while
                                        // false draws nothing at all.
                                        if (overlay.IsChecked != false)
                                        {
                                            // The images are read from the wwwroot/images folder
                                            // on local disk, not from object storage.
                                            string currentDirectory = _webHostEnvironment.WebRootPath;
                                            string imageFileName = overlay.IsChecked == true ? "tick-approved.png" : "unchecked.png";
                                            string imageFilePath = Path.Combine(currentDirectory, "images", imageFileName);

                                            if (System.IO.File.Exists(imageFilePath))
                                            {
                                                byte[] imageBytes = System.IO.File.ReadAllBytes(imageFilePath);
                                                if (imageBytes != null && imageBytes.Length > 0)
                                                {
                                                    iTextSharp.text.Image imageToAdd = iTextSharp.text.Image.GetInstance(imageBytes);
                                                    // The checkbox image is 15 points smaller than the
                                                    // overlay in each dimension, and the x + 5 below
                                                    // roughly centres it horizontally.
                                                    float imageWidth = ((float)overlay.Width - 15);
                                                    float imageHeight = ((float)overlay.Height - 15);

                                                    var addimageHeight = 61;
                                                    // The base + 61 value gives page height - PositionY
                                                    // - 34; for example 842 - 100 - 34 = 708 for the
                                                    // image's bottom edge.
                                                    yCoordinate += addimageHeight;
                                                    imageToAdd.ScaleAbsolute(imageWidth, imageHeight);

                                                    imageToAdd.SetAbsolutePosition(xCoordinate + 5, yCoordinate);

                                                    content.AddImage(imageToAdd);
                                                    continue;
                                                }
                                                else
                                                {
                                                    System.Console.WriteLine("Failed to read the image file.");
                                                }
                                            }
                                            else
                                            {
                                                System.Console.WriteLine("Image file not found: " + imageFilePath);
                                            }
                                        }
                                    }
                                }
                            }

                            // Must run before the using block disposes outputPdfStream, because
                            // closing the stamper is what writes the finished PDF; after an
                            // exception before this point the temp file is left incomplete and
                            // null is returned.
                            stamper.Close();
                            reader.Close();
                        }
                    }
                    return outputPdfPath;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"An exception occurred: {ex.Message}");
                    // Callers get null instead of an exception and must check for it before using
                    // the path.
                    return null;
                }
            }
        }
        // A field is filled only on a document the caller created or that is in one of the caller's workspaces.
        private Task<bool> HasFileAccessAsync(int fileId, int userId) =>
            _dbContext.Files.AnyAsync(f => f.Id == fileId && (f.Document.CreatorId == userId || _dbContext.UserWorkspaces.Any(uw => uw.UserId == userId && uw.WorkspaceId == f.Document.WorkspaceId)));

        /// <summary>
        /// Attaches a signature to one overlay and returns the Signature with Image replaced by a
        /// signed URL. The status codes are 404 for an unknown overlay, 403 when the caller lacks
        /// file access, 409 when neither a SignatureId nor a non-empty upload is given, and 500
        /// with the exception message on any throw. The signed URL is set after the last save here,
        /// so it is not written within this method.
        /// </summary>
        public async Task<ResponseType> UpsertOverlaySignature(UpsertOverlaySignature dto, string ipAddress)
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();
                // Assignee is included so the null check below can tell whether the overlay
                // belongs to a named assignee.
                var getOverlay = await _dbContext.Overlays.Include(x => x.Assignee).Where(x => x.Id == dto.OverlayId).FirstOrDefaultAsync();
                if (getOverlay == null)
                {
                    return new ResponseType()
                    {
                        StatusCode = 404,
                        Message = "Overlay not found."
                    };
                }
                // Access is checked against the overlay's file, using the
                // creator-or-workspace-member rule.
                if (!await HasFileAccessAsync(getOverlay.FileId, userId))
                {
                    return new ResponseType { StatusCode = 403, Message = "Access denied." };
                }
                // An existing SignatureId takes precedence, and any uploaded file is ignored in
                // that case.
                if (dto.SignatureId != null)
                {
                    getOverlay.SignatureId = dto.SignatureId;
                    getOverlay.IpAddress = ipAddress;
                    // Unassigned overlays record who signed them; assigned overlays keep their
                    // assignee as the signer.
                    if (getOverlay.Assignee == null)
                    {
                        //add th user who signed the document
                        getOverlay.userId = userId;
                    }
                    getOverlay.UpdatedAd = DateTime.UtcNow;
                    _dbContext.Overlays.Update(getOverlay);
                    // The overlay is saved before the activity, so if a later step throws, the
                    // overlay change is already stored while the response is 500.
                    await _dbContext.SaveChangesAsync();

                    // If no signature has this id, FindAsync returns null, reading signature.Id
                    // throws, and the catch returns 500.
                    var signature = await _dbContext.Signatures.FindAsync(dto.SignatureId);

                    // DocumentId is taken from the request as given; it is not compared with the
                    // overlay's document.
                    var activity = new Activity()
                    {
                        PerformBy = userId,
                        Type = ActivityType.Signature,
                        IpAddress = ipAddress,
                        SignatureId = signature.Id,
                        DocumentId = dto.DocumentId

                    };
                    _dbContext.Activities.Add(activity);
                    await _dbContext.SaveChangesAsync();

                    // Swaps the stored object name for a temporary download URL before returning
                    // it to the client.
                    signature.Image = await _googleStorage.GenerateSignedUrl(signature.Image, 30, false);
                    return new ResponseType()
                    {
                        StatusCode = 200,
                        Message = "Overlay updated successfully.",
                        Data = signature
                    };
                }
                else
                {
                    // A null or zero-length upload skips this block and ends in the 409 response.
                    if (dto.Signature?.Length > 0)
                    {
                        // The upload folder comes from the FilePaths:Signatures configuration key.
                        var path = _configuration["FilePaths:Signatures"];
                        var fileResponse = await _uploadFileService.UploadFile(path, dto.Signature);
                        // Upload failures pass their own status code and message through
                        // unchanged.
                        if (fileResponse.StatusCode != 200)
                        {
                            return new ResponseType()
                            {
                                StatusCode = fileResponse.StatusCode,
                                Message = fileResponse.Message
                            };
                        }
                        var signature = new e_signature_dotnet.Models.Signature
                        {
                            Image = fileResponse.FilePath,
                            UserId = userId
                        };
                        _dbContext.Signatures.Add(signature);
                        // Saved first so that signature.Id is generated before the overlay refers
                        // to it.
                        await _dbContext.SaveChangesAsync();

                        getOverlay.SignatureId = signature.Id;
                        getOverlay.IpAddress = ipAddress;
                        if (getOverlay.Assignee == null)
                        {
                            //add th user who signed the document
                            getOverlay.userId = userId;
                        }
                        getOverlay.UpdatedAd = DateTime.UtcNow;
                        _dbContext.Overlays.Update(getOverlay);
                        await _dbContext.SaveChangesAsync();
                        var activity = new Activity()
                        {
                            PerformBy = userId,
                            Type = ActivityType.Signature,
                            IpAddress = ipAddress,
                            SignatureId = signature.Id,
                            DocumentId = dto.DocumentId
                        };
                        _dbContext.Activities.Add(activity);
                        await _dbContext.SaveChangesAsync();

                        signature.Image = await _googleStorage.GenerateSignedUrl(signature.Image, 30, false);
                        return new ResponseType()
                        {
                            StatusCode = 200,
                            Message = "Overlay updated successfully.",
                            Data = signature
                        };
                    }
                }
                // Reached only when SignatureId is null and no non-empty file was sent.
                return new ResponseType()
                {
                    StatusCode = 409,
                    Message = "Could not update the overlay."
                };
            }
            catch (Exception ex)
            {
                return new ResponseType()
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Copies a template into a new document owned by the caller, inside one transaction. The
        /// 404, 403 and 409 returns happen before anything is written. Any exception rolls back the
        /// database writes and returns 500 with the message; on success the response carries no
        /// data, not even the new id.
        /// </summary>
        public async Task<ResponseType> Duplicate(int Id)
        {
            var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                var userId = _jwtToken.ExtractUserId();
                var user = await _dbContext.Users.Where(query => query.Id == userId).FirstOrDefaultAsync();
                if (user == null)
                {
                    return new ResponseType()
                    {
                        StatusCode = 404,
                        Message = "No authenticated user found!"
                    };
                }
                // IgnoreQueryFilters turns off global filters for the whole query, including the
                // included collections, so soft-deleted templates and children can be found and
                // copied.
                var currentdocument = await _dbContext.Documents
                    .IgnoreQueryFilters() // Bypass soft delete filter
                    .Include(doc => doc.Files).ThenInclude(f => f.Overlays)
                    .Include(query => query.Files).ThenInclude(query => query.FileLinks)
                    .Include(doc => doc.Assignees)
                    .Include(doc => doc.DocumentSetting)
                    .Include(doc => doc.Attachments)
                    .Where(doc => doc.Id == Id).FirstOrDefaultAsync();
                if (currentdocument == null)
                {
                    return new ResponseType()
                    {
                        StatusCode = 404,
                        Message = "document not found."
                    };
                }

                // The same access rule as file access: the caller must be the creator or a member
                // of the document's workspace.
                if (currentdocument.CreatorId != userId && !await _dbContext.UserWorkspaces.AnyAsync(uw => uw.UserId == userId && uw.WorkspaceId == currentdocument.WorkspaceId))
                {
                    return new ResponseType()
                    {
                        StatusCode = 403,
                        Message = "Access denied."
                    };
                }

                // Anything whose Type is not DocumentType.Document counts as a template here.
                if (currentdocument.Type == DocumentType.Document)
                {
                    return new ResponseType()
                    {
                        StatusCode = 409,
                        Message = "Only template can be duplicated."
                    };
                }

                // Stays 0 when the caller has no selected workspace.
                int currentWorkspaceId = 0;

                var userWorkspace = await _dbContext.UserWorkspaces
                .Where(uw => uw.IsSelected == true && uw.UserId == userId)
                .FirstOrDefaultAsync();

                if (userWorkspace != null)
                {
                    currentWorkspaceId = userWorkspace.WorkspaceId;
                }


                // The title is derived from the original title and the selected workspace id,
                // while the copy's WorkspaceId below is still the original's workspace.
                string title = await GenerateCloneTitleAsync(currentdocument.Title, currentWorkspaceId);

                // Status and IsDeleted are copied as they are, so a copy of a soft-deleted
                // template is also marked deleted.
                var duplicatedDocument = new e_signature_dotnet.Models.Document
                {
                    Title = title,
                    Type = currentdocument.Type,
                    Status = currentdocument.Status,
                    Date = currentdocument.Date,
                    AttachmentVideo = currentdocument.AttachmentVideo,
                    AttachmentLink = currentdocument.AttachmentLink,
                    EmailMessage = currentdocument.EmailMessage,
                    EmailSubject = currentdocument.EmailSubject,
                    IsDeleted = currentdocument.IsDeleted,
                    whome = currentdocument.whome,
                    SendingOption = currentdocument.SendingOption,
                    DocumentSetting = null,
                    WorkspaceId = currentdocument.WorkspaceId,
                    CreatorId = userId,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAd = DateTime.UtcNow
                };
                _dbContext.Documents.Add(duplicatedDocument);
                // Saved now so that duplicatedDocument.Id exists for every child row created
                // below.
                await _dbContext.SaveChangesAsync();
                // Broadcast to all connected clients before the commit; if a later step fails and
                // rolls back, the id sent here does not remain in the database.
                await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload()
                {
                    DocId = duplicatedDocument.Id,
                    Status = duplicatedDocument.Status,
                    StringStatus = duplicatedDocument.Status.ToString()
                });
                // Clone DocumentSetting (with new ID)
                if (currentdocument.DocumentSetting != null)
                {
                    // Settings are read again by DocumentId; if the Include found settings but
                    // this query finds none, the copy gets a row with default values.
                    var currentdocsettings = await _dbContext.DocumentSettings.Where(x => x.DocumentId == currentdocument.Id).FirstOrDefaultAsync();
                    if (currentdocsettings != null)
                    {
                        var clonedDocumentSetting = new DocumentSetting
                        {

                            expireAfter = currentdocsettings.expireAfter,
                            ReminderInterval = currentdocsettings.ReminderInterval,
                            ReminderMedium = currentdocsettings.ReminderMedium,
                            StatusNotificationMedium = currentdocsettings.StatusNotificationMedium,
                            ChatNotificationMedium = currentdocsettings.ChatNotificationMedium,
                            DocumentShare = currentdocsettings.DocumentShare,
                            SignatureDelegation = currentdocsettings.SignatureDelegation,
                            DownloadUnsignedDocument = currentdocsettings.DownloadUnsignedDocument,
                            DownloadAttachment = currentdocsettings.DownloadAttachment,
                            AddAttachment = currentdocsettings.AddAttachment,

                            DocumentId = duplicatedDocument.Id
                        };
                        _dbContext.DocumentSettings.Add(clonedDocumentSetting);
                        await _dbContext.SaveChangesAsync();
                    }
                    else
                    {
                        var clonedDocumentSetting = new DocumentSetting
                        {
                            DocumentId = duplicatedDocument.Id

                        };
                        _dbContext.DocumentSettings.Add(clonedDocumentSetting);
                        await _dbContext.SaveChangesAsync();
                    }

                }
                // Assignees are copied in the same order as currentdocument.Assignees, with Status
                // reset; the overlay mapping below depends on that order.
                var duplicatedAssignees = currentdocument.Assignees
                   .Select(a => new e_signature_dotnet.Models.Assignee
                   {
                       DocumentId = duplicatedDocument.Id,
                       Title = a.Title,
                       Label = a.Label,
                       Salutation = a.Salutation,
                       FirstName = a.FirstName,
                       LastName = a.LastName,
                       SenderOrReciver = a.SenderOrReciver,
                       Email = a.Email,
                       Color = a.Color,
                       Status = null,
                       countryCode = a.countryCode,
                       VerificationNumber = a.VerificationNumber,
                       Authorization = a.Authorization,
                       FilePassword = a.FilePassword,
                       AttachmentText = a.AttachmentText,
                       Indexing = a.Indexing

                   }).ToList();

                _dbContext.Assignees.AddRange(duplicatedAssignees);
                // Saved before the files so that each copied assignee has an Id for the overlays.
                await _dbContext.SaveChangesAsync();
                foreach (var item in currentdocument.Files)
                {
                    var fileobj = new File();
                    fileobj.DocumentId = duplicatedDocument.Id;
                    fileobj.Title = item.Title;
                    fileobj.Size = item.Size;
                    // FileContent is the same storage path, so the copy and the original point to
                    // the same stored PDF, which is not copied.
                    fileobj.FileContent = item.FileContent;
                    fileobj.Index = item.Index;
                    _dbContext.Files.Add(fileobj);
                    // Each file is saved on its own so that fileobj.Id exists before its links and
                    // overlays refer to it.
                    await _dbContext.SaveChangesAsync();
                    foreach (var query in item.FileLinks)
                    {
                        var fileLinkObj = new FileLink();
                        fileLinkObj.Link = query.Link;
                        fileLinkObj.PageNo = query.PageNo;
                        fileLinkObj.Height = query.Height;
                        fileLinkObj.Width = query.Width;
                        fileLinkObj.Top = query.Top;
                        fileLinkObj.Left = query.Left;
                        fileLinkObj.Label = query.Label;
                        fileLinkObj.FileId = fileobj.Id;
                        _dbContext.FileLinks.Add(fileLinkObj);
                    }

                    // Overlay layout is copied, but filled values are cleared: text, date,
                    // description and signature become null, IsChecked becomes false and
                    // IsMultilines becomes false.
                    foreach (var overlay in item.Overlays)
                    {
                        var overlayObj = new Overlay();
                        overlayObj.PositionX = overlay.PositionX;
                        overlayObj.Label = overlay.Label;
                        overlayObj.IsRequired = overlay.IsRequired;
                        overlayObj.IsMultilines = false;


                        overlayObj.PositionY = overlay.PositionY;
                        overlayObj.Height = overlay.Height;
                        overlayObj.Width = overlay.Width;
                        overlayObj.PageNo = overlay.PageNo;
                        overlayObj.OverlayType = overlay.OverlayType;
                        overlayObj.TextDescription = null;
                        overlayObj.IsChecked = false;
                        overlayObj.OverlayDate = null;
                        overlayObj.OverlayText = null;
                        overlayObj.Email = overlay.Email;
                        overlayObj.Signature = null;
                        overlayObj.FileId = fileobj.Id;
                        // Maps the old assignee to the new one by list position. Example: original
                        // assignee ids [7, 9] and AssigneeId 9 give index 1, so the second copied
                        // assignee is used. A null or unknown AssigneeId gives -1, and
                        // ElementAtOrDefault(-1) yields null.
                        overlayObj.AssigneeId = duplicatedAssignees.ElementAtOrDefault(currentdocument.Assignees.ToList().FindIndex(a => a.Id == overlay.AssigneeId))?.Id;
                        _dbContext.Overlays.Add(overlayObj);
                    }
                    // Saves this file's links and overlays in one call.
                    await _dbContext.SaveChangesAsync();

                }

                foreach (var item in currentdocument.Attachments)
                {
                    // Attachments share FilePath with the original, so both documents refer to the
                    // same stored object.
                    var attachmentObj = new src.Models.Attachment();
                    attachmentObj.FilePath = item.FilePath;
                    attachmentObj.Name = item.Name;
                    attachmentObj.DocumentId = duplicatedDocument.Id;
                    attachmentObj.FileType = item.FileType;
                    _dbContext.Attachments.Add(attachmentObj);
                }

                // History entries with the same message go to both the copy and the original
                // template; the names and the title are HTML-encoded because the message is stored
                // with markup.
                var documentHistory = new DocumentHistory
                {
                    DocumentId = duplicatedDocument.Id,
                    Name = user != null ? user.FirstName + " " + user.LastName : "",
                    status = DocumentHistoryStatus.Duplicated,
                    message = $"{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has created duplicate of template <b>`{System.Net.WebUtility.HtmlEncode(currentdocument.Title)}`</b>.",
                    CreatedAt = DateTime.UtcNow
                };
                _dbContext.DocumentHistories.Add(documentHistory);

                var parentDocumentHistory = new DocumentHistory
                {
                    DocumentId = currentdocument.Id,
                    Name = user != null ? user.FirstName + " " + user.LastName : "",
                    status = DocumentHistoryStatus.Duplicated,
                    message = $"{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has created duplicate of template <b>`{System.Net.WebUtility.HtmlEncode(currentdocument.Title)}`</b>.",
                    CreatedAt = DateTime.UtcNow
                };
                _dbContext.DocumentHistories.Add(parentDocumentHistory);

                // The attachments and the two history rows are written here, and then the commit
                // makes every write from this method permanent together.
                await _dbContext.SaveChangesAsync();
                await transaction.CommitAsync();


                return new ResponseType()
                {
                    StatusCode = 200,
                    Message = "document duplicated successfully.",
                };
            }
            catch (Exception ex)
            {
                // Rollback removes every row added in this call, but it cannot take back the
                // SignalR message already sent.
                await transaction.RollbackAsync();
                return new ResponseType()
                {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }
        }

    }
}
