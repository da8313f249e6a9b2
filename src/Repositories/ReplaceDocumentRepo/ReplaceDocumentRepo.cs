/*
 * Replaces one document with a fresh copy of another inside a single database transaction. It
 * deletes the current document and every row hanging off it (activities, histories, setting,
 * assignees, attachments, overlays, files, chat groups and messages), then builds a new document
 * from the chosen template. The new document keeps the old title, creator and initiator. Its
 * video, files and attachments are copied in Google Storage and its assignees, overlays and
 * setting are cloned. Every database write goes through the shared context, so the rollback in the
 * catch block undoes them all; storage copies are not part of that transaction.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.SignalRChatHub;
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.Repositories.ReplaceDocumentRepo
{
    /// <summary>
    /// Repository behind IReplaceDocumentRepo. It uses the database context for all reads and
    /// writes, Google Storage for copying blobs, configuration for target folders and the SignalR
    /// hub for a status broadcast.
    /// </summary>
    public class ReplaceDocumentRepo : IReplaceDocumentRepo
    {
        private readonly DatabaseContext _context;
        private readonly IGoogleStorage _googleStorage;
        private readonly IConfiguration _configuration;
        private readonly IHubContext<ChatHub> _hubContext;

        /// <summary>
        /// All four dependencies are injected and kept for the single public operation below.
        /// </summary>
        public ReplaceDocumentRepo(DatabaseContext context, IGoogleStorage googleStorage, IConfiguration configuration, IHubContext<ChatHub> hubContext)
        {
            _context = context;
            _googleStorage = googleStorage;
            _configuration = configuration;
            _hubContext = hubContext;
        }

        /// <summary>
        /// Returns 404 when either id is unknown and 409 when the replacement is a plain document.
        /// It returns 500 with the innermost exception message on any failure, and otherwise 200
        /// with the new Document entity as Data. clientIp is not read in this method.
        /// </summary>
        public async Task<ResponseType> ReplaceDocument(ReplaceDocumentDto replaceDocumentDto, string clientIp)
        {
            ResponseType response = new ResponseType();
            // The transaction spans every SaveChangesAsync below, so the many intermediate saves
            // are only made permanent by the CommitAsync near the end.
            var transactions = await _context.Database.BeginTransactionAsync();


            try
            {
                // *GETTING CURRENT DOCUMENT FROM THE DATABASE
                Document? currentDocument = await _context.Documents.Include(query => query.Files).ThenInclude(f => f.Overlays).Include(doc => doc.Assignees).Include(doc => doc.DocumentSetting).Include(doc => doc.Attachments).Include(doc => doc.Activities).Include(doc => doc.documentHistories).FirstOrDefaultAsync(query => query.Id == replaceDocumentDto.CurrentDocumentId);

                // * CHECKING AVAILABLITY OF DOCUMENT IT MUST BE NOT NULL!
                if (currentDocument == null)
                {
                    response.StatusCode = 404;
                    response.Message = "No such document found against the provided current document id.";
                    return response;
                }

                // *GETTING NEW DOCUMENT FROM THE DATABASE
                Document newDocument = await _context.Documents.Where(query => query.Id == replaceDocumentDto.NewDocumentId).Include(query => query.Files).ThenInclude(f => f.Overlays).Include(doc => doc.Assignees).Include(doc => doc.DocumentSetting).Include(doc => doc.Attachments).FirstOrDefaultAsync();

                // * CHECKING AVAILABLITY OF DOCUMENT IT MUST BE NOT NULL!
                if (newDocument == null)
                {
                    response.StatusCode = 404;
                    response.Message = "No such document found against the provided new document id.";
                    return response;
                }

                // Only a source whose type is not Document (a template) may be copied in; the
                // check runs before anything is deleted.
                if (newDocument.Type == Configurations.Enums.DocumentType.Document)
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "You can't replace with a document! Please try to replace it with template."
                    };
                }

                // The title is captured before the current document is removed, because the
                // replacement takes over this title rather than the template's.
                string currentDocTitle = currentDocument.Title;

                // *REMOVING CURRENT DOCUMENT ACTIVITIES
                if (currentDocument.Activities.Count > 0)
                {
                    // Child rows are deleted before the document itself, so no remaining row still
                    // points at the document when it is removed.
                    _context.Activities.RemoveRange(currentDocument.Activities);
                    await _context.SaveChangesAsync();
                }

                // *REMOVING CURRENT DOCUMENT DOCUMENT HISTORIES
                if (currentDocument.documentHistories != null && currentDocument.documentHistories.Count > 0)
                {
                    // documentHistories is null-checked here while the other included collections
                    // are read directly.
                    _context.DocumentHistories.RemoveRange(currentDocument.documentHistories);
                    await _context.SaveChangesAsync();
                }

                // *REMOVING CURRENT DOCUMENT SETTING
                var currentDocumentSetting = currentDocument.DocumentSetting != null ? await _context.DocumentSettings.FindAsync(currentDocument.DocumentSetting.Id) : null;
                // FindAsync looks the setting up by the Id of the already loaded navigation; when
                // the document has no setting, nothing is removed.
                if (currentDocumentSetting != null)
                {
                    _context.DocumentSettings.Remove(currentDocumentSetting);
                    await _context.SaveChangesAsync();
                }

                // *REMOVING CURRENT DOCUMENT ASSIGNEES
                if (currentDocument.Assignees.Count > 0)
                {
                    _context.Assignees.RemoveRange(currentDocument.Assignees);
                    await _context.SaveChangesAsync();
                }

                // *REMOVING CURRENT DOCUMENT AATTACHMENTS
                if (currentDocument.Attachments.Count > 0)
                {
                    _context.Attachments.RemoveRange(currentDocument.Attachments);
                    await _context.SaveChangesAsync();
                }

                // *REMOVING CURRENT DOCUMENT FILES
                if (currentDocument.Files.Count > 0)
                {
                    foreach (var file in currentDocument.Files)
                    {
                        // Overlays belong to files, so each file's overlays are removed and saved
                        // before the files themselves are removed.
                        if (file.Overlays.Count > 0)
                        {
                            _context.Overlays.RemoveRange(file.Overlays);
                            await _context.SaveChangesAsync();
                        }
                    }

                    _context.Files.RemoveRange(currentDocument.Files);
                    await _context.SaveChangesAsync();
                }



                // *REMOVING GROUPS AND MESSAGES IF DOCUMENT IS TEAM / GROUP CHAT
                var docGroups = await _context.Groups.Where(query => query.DocumentId == currentDocument.Id).ToListAsync();

                // Chat groups are not part of the include chain above, so they are fetched
                // separately by DocumentId.
                if (docGroups.Count > 0)
                {
                    var groupIds = docGroups.Select(g => g.Id).ToList();
                    // Messages are matched against the collected group ids in one query, so every
                    // message of every group of this document is found at once, then removed
                    // before the groups.
                    var docMessages = await _context.Messages.Where(query => groupIds.Contains(query.GroupId)).ToListAsync();

                    if (docMessages.Count > 0)
                    {
                        _context.Messages.RemoveRange(docMessages);
                        await _context.SaveChangesAsync();
                    }

                    _context.Groups.RemoveRange(docGroups);
                    await _context.SaveChangesAsync();
                }



                // * FINALLY REMOVING THE CURRENT DOCUMENT
                _context.Documents.Remove(currentDocument);
                // By this point every dependent row listed above has been removed and saved, so
                // only the document row remains to delete.
                await _context.SaveChangesAsync();



                // *LOGIC TO DUPLICATED THE DOCUMENT THAT WILL BE SELECTED TO REPLACE THE CURRENT ONE
                string attachmentTargetFolder = _configuration["FilePaths:DuplicatedVideos"];

                // Stays empty when the template has no video, so the new document stores an empty
                // string rather than null in AttachmentVideo.
                string tempVideoPath = "";

                if (newDocument.AttachmentVideo != null && newDocument.AttachmentVideo != "")
                {
                    string documentVideoExtension = ".mp4";
                    // The name carries a UTC timestamp down to milliseconds (yyyyMMddHHmmssfff, 17
                    // digits) to tell copies apart within the configured folder.
                    tempVideoPath = $"{attachmentTargetFolder}/duplicated-video-{DateTime.UtcNow:yyyyMMddHHmmssfff}{documentVideoExtension}";

                    // The blob is copied to tempVideoPath, and that path is what the new document
                    // records; the call's return value is not read.
                    var docFileResponse = await _googleStorage.DuplicateFile(newDocument.AttachmentVideo, tempVideoPath);
                }


                // Title, CreatorId and InitiatorId come from the deleted document, and the rest is
                // copied from the template. Type is Template only when DocType is exactly
                // "templates"; any other value, including null, gives Document.
                Document newDuplicatedDocument = new Document
                {
                    Title = currentDocTitle,
                    Type = replaceDocumentDto.DocType == "templates" ? Configurations.Enums.DocumentType.Template : Configurations.Enums.DocumentType.Document,// *type set to documents by default!
                    Status = newDocument.Status,
                    Authorization = newDocument.Authorization,
                    AttachmentVideo = tempVideoPath,
                    AttachmentLink = newDocument.AttachmentLink,
                    EmailSubject = newDocument.EmailSubject,
                    IsDeleted = newDocument.IsDeleted,
                    EmailMessage = newDocument.EmailMessage,
                    ReferenceNummber = newDocument.ReferenceNummber,
                    Certificate = newDocument.Certificate,
                    MergerdFiles = newDocument.MergerdFiles,
                    IsShared = newDocument.IsShared,
                    whome = newDocument.whome,
                    SendingOption = newDocument.SendingOption,
                    SenderId = newDocument.SenderId,
                    CreatorId = currentDocument.CreatorId,
                    InitiatorId = currentDocument.InitiatorId,
                    RequestTypeId = newDocument.RequestTypeId,
                    Date = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAd = DateTime.UtcNow,
                    WorkspaceId = newDocument.WorkspaceId
                };
                _context.Documents.Add(newDuplicatedDocument);
                // This save gives the new document its generated Id, which the status broadcast
                // and every cloned child row below need as their DocumentId.
                await _context.SaveChangesAsync();

                // *SENDING REAL TIME SIGNAL
                await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload
                {
                    DocId = newDuplicatedDocument.Id,
                    Status = newDuplicatedDocument.Status,
                    StringStatus = newDuplicatedDocument.Status.ToString()
                });



                // *DUPLICATING DOCUMANT ASSIGNEES
                var assignees = newDocument.Assignees.Select(a => new Assignee
                {
                    DocumentId = newDuplicatedDocument.Id,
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
                // The clones are built in the same order as newDocument.Assignees, with Status
                // reset to null. The overlay mapping below relies on that order; this save assigns
                // their new Ids.
                _context.Assignees.AddRange(assignees);
                await _context.SaveChangesAsync();

                // *DUPLICATING FILES
                string newFileBasePath = _configuration["FilePaths:DuplicatedFiles"];
                foreach (var file in newDocument.Files)
                {
                    // Each copied file gets its own timestamped .pdf name under the configured
                    // DuplicatedFiles folder.
                    string tempFilePath = $"{newFileBasePath}/duplicated-file-{DateTime.UtcNow:yyyyMMddHHmmssfff}.pdf";
                    // DuplicateFile is read through dynamic, so the Status member is resolved at
                    // run time; a missing member would throw and roll everything back.
                    dynamic response2 = await _googleStorage.DuplicateFile(file.FileContent, tempFilePath);

                    // *CHECKING IF THE FILE COPY/PASTE/DUPLICATION IS SUCCESS! OR NOT
                    if (response2.Status == 200)
                    {
                        var fileData = new Models.File
                        {
                            DocumentId = newDuplicatedDocument.Id,
                            Title = file.Title,
                            Size = file.Size,
                            FileContent = tempFilePath,
                            Index = file.Index,
                        };
                        _context.Files.Add(fileData);
                        // Saving here provides fileData.Id so the cloned overlays can point at the
                        // new file.
                        await _context.SaveChangesAsync();

                        foreach (var o in file.Overlays)
                        {
                            // Position, size, page, label, type and email are copied, while every
                            // filled-in value (checked state, text, date, signature, required,
                            // multiline) is reset to a blank field.
                            var overlay = new Overlay
                            {
                                PositionX = o.PositionX,
                                PositionY = o.PositionY,
                                AssigneeId = assignees.ElementAtOrDefault(newDocument.Assignees.ToList().FindIndex(a => a.Id == o.AssigneeId))?.Id,
                                Height = o.Height,
                                Width = o.Width,
                                PageNo = o.PageNo,
                                Label = o.Label,
                                OverlayType = o.OverlayType,
                                Email = o.Email,
                                IsRequired = false,
                                IsMultilines = false,
                                TextDescription = null,
                                IsChecked = false,
                                OverlayDate = null,
                                OverlayText = null,
                                Signature = null,
                                FileId = fileData.Id
                            };
                            _context.Overlays.Add(overlay);
                        }
                        // The overlays of one file are saved together once its loop finishes.
                        await _context.SaveChangesAsync();
                    }
                }





                // *DUPLICATING ATTACHMENT FILES
                string newAttachmentFileBasePath = _configuration["FilePaths:DuplicatedAttachments"];
                foreach (var att in newDocument.Attachments)
                {
                    string ext = att.FileType;
                    // The attachment's FileType is appended as-is as the extension, so it is
                    // expected to already include its dot.
                    string tempFilePath = $"{newAttachmentFileBasePath}/duplicated--attachment-file-{DateTime.UtcNow:yyyyMMddHHmmssfff}{ext}";
                    dynamic respone3 = await _googleStorage.DuplicateFile(att.FilePath, tempFilePath);

                    // *CHECKING IF THE FILE COPY/PASTE/DUPLICATION IS SUCCESS! OR NOT
                    if (respone3.Status == 200)
                    {
                        var attachment = new src.Models.Attachment
                        {
                            FilePath = tempFilePath,
                            Name = att.Name,
                            DocumentId = newDuplicatedDocument.Id,
                            FileType = att.FileType
                        };
                        _context.Attachments.Add(attachment);
                    }
                }
                // All attachments added in the loop are written with this single save.
                await _context.SaveChangesAsync();

                // When the template has a setting, each option is copied onto a new row tied to
                // the new document, with fresh timestamps.
                if (newDocument.DocumentSetting != null)
                {
                    var newDocSetting = new DocumentSetting
                    {
                        DocumentId = newDuplicatedDocument.Id,
                        expireAfter = newDocument.DocumentSetting.expireAfter,
                        AddAttachment = newDocument.DocumentSetting.AddAttachment,
                        DocumentShare = newDocument.DocumentSetting.DocumentShare,
                        ReminderMedium = newDocument.DocumentSetting.ReminderMedium,
                        DownloadAttachment = newDocument.DocumentSetting.DownloadAttachment,
                        ReminderInterval = newDocument.DocumentSetting.ReminderInterval,
                        ChatNotificationMedium = newDocument.DocumentSetting.ChatNotificationMedium,
                        DownloadUnsignedDocument = newDocument.DocumentSetting.DownloadUnsignedDocument,
                        StatusNotificationMedium = newDocument.DocumentSetting.StatusNotificationMedium,
                        SignatureDelegation = newDocument.DocumentSetting.SignatureDelegation,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAd = DateTime.UtcNow
                    };
                    _context.DocumentSettings.Add(newDocSetting);
                    await _context.SaveChangesAsync();
                }
                else
                {
                    // Without a template setting, a row holding only the document id and
                    // timestamps is still created, so the new document always ends up with a
                    // setting.
                    var newDocSetting = new DocumentSetting
                    {
                        DocumentId = newDuplicatedDocument.Id,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAd = DateTime.UtcNow
                    };
                    _context.DocumentSettings.Add(newDocSetting);
                    await _context.SaveChangesAsync();
                }


                // Only reached after every step succeeded, and this is the point where the
                // deletions and insertions become permanent.
                await transactions.CommitAsync();

                response.StatusCode = 200;
                // The message wording follows the same "templates" check used for the new
                // document's Type.
                response.Message = $"{(replaceDocumentDto.DocType == "templates" ? "Template" : "Document")} replaced successfully!";
                response.Data = newDuplicatedDocument;

                return response;
            }
            catch (Exception e)
            {
                // Undoes every database change made since BeginTransactionAsync. Blobs already
                // copied in Google Storage are left in place.
                await transactions.RollbackAsync();

                response.StatusCode = 500;
                // The inner exception is preferred because EF Core update errors usually wrap the
                // database's own message there.
                response.Message = e.InnerException != null ? e.InnerException.Message : e.Message;

                return response;
            }
        }
    }
}
