/*
 * Handles the document lifecycle: uploading PDFs as documents or templates, building numbered copy
 * titles, turning a URL into an in-memory upload, reading and changing per-document settings,
 * listing and posting chat messages, and soft-deleting documents. The methods share `_dbContext`.
 * They read the acting user's id from `_jwtToken`, and upload files through `_uploadFileService`
 * to a folder taken from `_configuration`. Creation and the two delete methods run inside a
 * database transaction, so several SaveChanges calls can commit or roll back together. Newly
 * created documents always get a DocumentSetting row, which the settings methods later read and
 * overwrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO;
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.Models;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        /// <summary>
        /// Builds a title that does not yet exist in the workspace: the original title plus " -
        /// Copy", then " (n)" where n is one above the highest number already in use. Example: for
        /// "Plan", with "Plan - Copy" and "Plan - Copy (2)" stored, the numbers are {0, 2}, the max
        /// is 2, and the result is "Plan - Copy (3)". With no matches, DefaultIfEmpty(-1) gives -1
        /// + 1 = 0, so the bare "Plan - Copy" is returned.
        /// </summary>
        private async Task<string> GenerateCloneTitleAsync(string originalTitle, int workspaceId)
        {
            string baseName = originalTitle + " - Copy";

            // Get all titles that start with the baseName for the specified workspace
            var existingTitles = await _dbContext.Documents
                .Where(d => d.Title.StartsWith(baseName) && d.WorkspaceId == workspaceId)
                .ToListAsync();

            // Find the highest existing number suffix
            var existingNumbers = new List<int>();

            foreach (var doc in existingTitles)
            {
                if (doc.Title == baseName)
                {
                    // The base name itself exists, meaning the next would be 1
                    existingNumbers.Add(0);  // Indicative that the basename exists without a number
                }
                else
                {
                    // Check if the title has an appended number, match the pattern "<baseName> (<number>)"
                    var match = System.Text.RegularExpressions.Regex.Match(doc.Title, @"^" + System.Text.RegularExpressions.Regex.Escape(baseName) + @" \((\d+)\)$");
                    // Only an exact "<baseName> (<digits>)" ending counts. Titles with anything
                    // after the closing parenthesis are ignored.
                    if (match.Success)
                    {
                        // int.Parse throws OverflowException if the digits exceed int.MaxValue,
                        // and that exception leaves this method.
                        existingNumbers.Add(int.Parse(match.Groups[1].Value));
                    }
                }
            }

            // Determine the next number
            int nextNumber = existingNumbers.DefaultIfEmpty(-1).Max() + 1;

            // Construct the unique title
            return nextNumber == 0 ? baseName : $"{baseName} ({nextNumber})";
        }


        /// <summary>
        /// Turns each uploaded file into a Document with its File, Activity, DocumentHistory and
        /// default DocumentSetting rows. All of them share one transaction that is committed only
        /// after the loop. The creator comes from the JWT user, while the activity's PerformBy
        /// comes from the currentUser argument. The success message depends on whether the batch is
        /// documents or templates.
        /// </summary>
        public async Task<IActionResult> CreateDocumentsAsync([FromBody] AddDocumentDto addDocument, int currentUser, string ip)
        {
            // The configured path is where UploadFile stores the files. If it is missing, the
            // method returns 409 before any transaction is opened.
            string? filePath = _configuration["FilePaths:Files"];
            if (filePath is null)
            {
                return Conflict(new Bad<string>($"Configuration error! Please make sure your app settings are properly defined."));
            }

            // The rows saved inside the loop become permanent only through the commit after the
            // loop. A failed upload rolls back the rows of earlier files in the same request too.
            var tranasction = await _dbContext.Database.BeginTransactionAsync();

            try
            {
                // The user found from this id is used for CreatorId, InitiatorId and the history
                // text. The activity row uses currentUser instead.
                int userId = _jwtToken.ExtractUserId();
                var user = await _dbContext.Users.FindAsync(userId);
                var filesData = addDocument.Files;
                var work = await _dbContext.Workspaces.FindAsync(addDocument.WorkSpaceId);
                // A missing workspace returns 404 before any file is processed.
                if(work == null)
                {
                   return NotFound(new Bad<string>($"No workspace found with the provided workspace id!"));
                }

                // Files are handled one at a time. Each file's rows are saved before the next file
                // is read, all within the same transaction.
                foreach (var fileData in filesData)
                {                    
                    string? fileExtension = Path.GetExtension(fileData.FileName);

                    // The comparison is exact and case-sensitive, so a name ending in ".PDF" is
                    // rejected with 400. A later invalid file returns before the commit, after
                    // earlier files were already saved in the transaction.
                    if (fileExtension != ".pdf")
                    {
                        return BadRequest(new Bad<string>($"Invalid file! Please make sure you are uploading a file with the extension '.pdf'."));
                    }

                    // Create a new document object
                    var doc = new e_signature_dotnet.Models.Document
                    {
                        Title = Path.GetFileNameWithoutExtension(fileData.FileName),
                        Type = addDocument.Type,
                        WorkspaceId = addDocument.WorkSpaceId,
                        Date = DateTime.UtcNow,
                        Origin = DocumentType.Document
                    };

                    // When the workspace's Documents collection is null, the ?. skips this call.
                    // The document is still tracked through the DbSet add below.
                    work.Documents?.Add(doc);

                    _dbContext.Documents.Add(doc);
                    // This first save assigns doc.Id. The File, Activity, history and settings
                    // rows below all need that id as their DocumentId.
                    await _dbContext.SaveChangesAsync();
                    doc.CreatorId = user.Id;

                    // Only the Document type gets an initiator. Templates keep InitiatorId unset.
                    if (addDocument.Type == DocumentType.Document)
                    {
                        doc.InitiatorId = user.Id;
                    }
                    _dbContext.Documents.Update(doc);
                    await _dbContext.SaveChangesAsync();
                    // upload logic
                    if (fileExtension != ".pdf")
                    {
                        return BadRequest(new Bad<string>($"Invalid file! Please make sure you are uploading a file with the extension '.pdf'."));
                    }

                    FileUploadResponseType fileUpload;

                    // The third argument is passed as null. The returned FilePath is stored as the
                    // File row's FileContent.
                    fileUpload = await _uploadFileService
                               .UploadFile(
                                          filePath,
                                          fileData,
                                          null
                                     );
                    // Any status other than 200 rolls back everything saved in this request,
                    // including earlier files, and returns 400.
                    if (fileUpload.StatusCode != 200)
                    {
                        await tranasction.RollbackAsync();
                        return BadRequest(new Bad<string>($"Failed to upload file! Please try again later."));
                    }

                    // Create a new file object with the relation of the newly created document.
                    var file = new e_signature_dotnet.Models.File
                    {
                        Title = Path.GetFileNameWithoutExtension(fileData.FileName) + ".pdf",
                        Size = Convert.ToInt32(fileData.Length),
                        FileContent = fileUpload.FilePath,
                        DocumentId = doc.Id
                    };

                    // Size uses Convert.ToInt32 on the long length, which throws OverflowException
                    // for files larger than int.MaxValue bytes; the catch below then returns 400.
                    _dbContext.Files.Add(file);
                    await _dbContext.SaveChangesAsync();

                    //-----------------------------------------------------------//
                    #region Creating activity

                    var activity = new e_signature_dotnet.Models.Activity
                    {
                        IpAddress = ip,
                        DocumentId = doc.Id,
                        Type = ActivityType.Created,
                        PerformBy = currentUser,
                        CreatedAt = DateTime.UtcNow
                    };
                    #endregion
                    //--------------------------------------------------------------//

                    //--------------------------------------------------------------//
                    #region saving intial document
                    var docHistory = new DocumentHistory
                    {
                        DocumentId = doc.Id,
                        Name = user != null ? (user.FirstName + " " + user.LastName) : "",
                        status = DocumentHistoryStatus.Uploaded,
                        message = $"<b>{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has Uploaded <b>{System.Net.WebUtility.HtmlEncode(doc.Title)}</b>.",
                        CreatedAt = DateTime.UtcNow
                    };
                    #endregion
                    //----------------------------------------------------------//

                    var docSetting = new DocumentSetting
                    {
                        DocumentId = doc.Id,
                        expireAfter = ExpiryDayInterval.SevenDays,
                        ReminderInterval = ReminderDayInterval.ThreeDays,
                        ReminderMedium = ReminderMedium.Email,
                        StatusNotificationMedium = StatusNotificationMedium.Email,
                        ChatNotificationMedium = ChatNotificationMedium.Email,
                        DocumentShare = false,
                        SignatureDelegation = false,
                        DownloadUnsignedDocument = false,
                        DownloadAttachment = false,
                        AddAttachment = false
                    };
                    // The history, activity and settings rows for this file are written in one
                    // save. The defaults are a seven-day expiry, three-day email reminders, email
                    // notifications, and every share, delegation and download flag off.
                    _dbContext.DocumentHistories.Add(docHistory);
                    _dbContext.Activities.Add(activity);
                    _dbContext.DocumentSettings.Add(docSetting);
                    await _dbContext.SaveChangesAsync();
                }

                // Reached only when every file passed validation and upload, so the whole batch is
                // kept together.
                await tranasction.CommitAsync();

                return Ok(new Bad<string>(addDocument.Type == DocumentType.Document
                    ? "Your documents have been successfully uploaded!"
                    : "Your templates have been successfully uploaded!"));
            }
            catch (Exception ex)
            {
                // Any exception becomes a 400 whose body is the exception message text.
                return BadRequest("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Downloads the body with the shared HttpClient. EnsureSuccessStatusCode throws
        /// HttpRequestException on a non-2xx status, so callers get an exception rather than empty
        /// bytes. The using block releases the response after the bytes are read.
        /// </summary>
        private async Task<byte[]> DownloadFileContentAsync(string fileUrl)
        {
            using (HttpResponseMessage response = await _httpClient.GetAsync(fileUrl))
            {
                response.EnsureSuccessStatusCode();
                var contentBytes = await response.Content.ReadAsByteArrayAsync();
                return contentBytes;
            }
        }

        /// <summary>
        /// Wraps the downloaded bytes in a FormFile backed by a MemoryStream, so the URL's content
        /// can go through code that expects an upload. The content type is always set to
        /// application/pdf, whatever the bytes are. Any failure, including download errors, is
        /// rethrown as InvalidOperationException with the original as inner exception.
        /// </summary>
        public async Task<IFormFile> ConvertUrlToIFormFileAsync(string fileUrl)
        {
            try
            {
                byte[] fileBytes = await DownloadFileContentAsync(fileUrl);
                // Path.GetFileName keeps only the last path segment, so "files/abc.pdf" gives
                // "abc.pdf". That value serves as both the form field name and the file name.
                string fileName = Path.GetFileName(fileUrl);     
                //since I dont know what file name is being saved as in the url i am making it for the gived file extension manually

                var formFile = new FormFile(new MemoryStream(fileBytes), 0, fileBytes.Length, fileName, fileName)
                {
                    Headers = new HeaderDictionary(),
                    ContentType = "application/pdf"
                };

                return formFile;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error converting URL to IFormFile: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Projects the matching document into its id, title, type, date, workspace id and title,
        /// and file titles only. Because it filters by primary key, the list holds zero or one
        /// item.
        /// </summary>
        public async Task<ResponseType> GetDocumentsDataById(int id)
        {
            var docs = await _dbContext.Documents
                .Where(d => d.Id == id)
                .Select(docs => new
                {
                    docs.Id,
                    workspace = new
                    {
                        docs.Workspace.Id,
                        docs.Workspace.Title,
                    },
                    docs.Title,
                    docs.Type,
                    docs.Date,
                    files = docs.Files.Select(file => new
                    {
                        file.Title
                    })
                })
                .ToListAsync();
            // Returns 200 even when no document matched, in which case Data is an empty list.
            return new ResponseType()
            {
                StatusCode = 200,
                Message = "document fetched successfully.",
                Data = docs
            };
        }

        /// <summary>
        /// Looks settings up by document id, not by settings id, and takes the first match. Because
        /// of the Include, the returned settings carry their Document entity in Data.
        /// </summary>
        public async Task<ResponseType> GetDocumentSettingsById(int docId)
        {
            try
            {
                var settings = await _dbContext.DocumentSettings
                    .Include(d => d.Document)
                    .Where(s => s.DocumentId == docId)
                    .FirstOrDefaultAsync();
                if (settings != null)
                {
                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Settings fetched successfully.",
                        Data = settings
                    };
                }

                // A document with no settings row gives 404.
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "Settings not found."
                };
            }
            catch (Exception ex)
            {
                // Any exception becomes a 500 carrying the exception message.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Finds settings by their own id and overwrites them from the DTO. It can also rename the
        /// document and always adds a history row when settings exist. The rename is saved on its
        /// own before the settings save, so it stays even if a later save fails.
        /// </summary>
        public async Task<ResponseType> UpdateDocumentSettings(int settingsId, DocumentSettingUpdateDto dto)
        {
            try
            {
                // The acting user supplies the first name written into the history row.
                int userId = _jwtToken.ExtractUserId();
                var authUser = await _dbContext.Users.FindAsync(userId);

                // Fetch settings and related document in one query
                var settings = await _dbContext.DocumentSettings
                    .Include(s => s.Document)
                    .Where(s => s.Id == settingsId)
                    .FirstOrDefaultAsync();

                // This is null when no settings row matches. In that case neither the rename nor
                // the settings update runs.
                var document = settings?.Document;

                // Update document title if provided
                if (document != null && !string.IsNullOrEmpty(dto.DocName))
                {
                    // A null or empty DocName leaves the title unchanged.
                    document.Title = dto.DocName;
                    _dbContext.Documents.Update(document);
                    await _dbContext.SaveChangesAsync();
                }

                // Update settings if found
                if (settings != null)
                {
                    // Every field is replaced, with no partial update. Values left out of the DTO
                    // take their defaults (false or the enum default) and overwrite what was
                    // stored. DownloadIntiatedDocument is also set here, though creation does not
                    // set it.
                    settings.expireAfter = dto.expireAfter;
                    settings.ReminderInterval = dto.ReminderInterval;
                    settings.ReminderMedium = dto.ReminderMedium;
                    settings.StatusNotificationMedium = dto.StatusNotificationMedium;
                    settings.ChatNotificationMedium = dto.ChatNotificationMedium;
                    settings.DocumentShare = dto.documentShare;
                    settings.SignatureDelegation = dto.signatureDelegation;
                    settings.DownloadUnsignedDocument = dto.downloadUnsignedDocument;
                    settings.DownloadAttachment = dto.downloadAttachment;
                    settings.AddAttachment = dto.addAttachment;
                    settings.DownloadIntiatedDocument = dto.downloadIntiatedDocument;

                    _dbContext.DocumentSettings.Update(settings);
                    await _dbContext.SaveChangesAsync();

                    // The history row is written in a second save after the settings save. It
                    // records only the user's first name.
                    var history = new DocumentHistory
                    {
                        DocumentId = document.Id,
                        Name = authUser.FirstName ?? "",
                        status = DocumentHistoryStatus.SettingsUpdate,
                        message = $"<b>{System.Net.WebUtility.HtmlEncode(authUser.FirstName)}</b> updated this document setting.",
                        CreatedAt = DateTime.UtcNow
                    };
                    _dbContext.DocumentHistories.Add(history);
                    await _dbContext.SaveChangesAsync();

                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Settings updated successfully.",
                        Data = settings
                    };
                }

                // An unknown settings id gives 404.
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "Settings not found."
                };
            }
            catch (Exception ex)
            {
                // Any exception becomes a 500 carrying the exception message.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Lists every active group, across all documents. Each group carries its users (assignees
        /// without a user are skipped) and its text or nudge messages, newest first. Groups are
        /// sorted by their latest text message time. Groups with no text message fall back to
        /// DateTime.MinValue and sort last, and nudge-only messages do not affect the order.
        /// </summary>
        public async Task<ResponseType> GetDocChats()
        {
            var docChats = await _dbContext.Groups.Where(g => g.Status == true).Select(group => new
            {
                group.Id,
                group.Title,
                users = group.Assignees.Where(assignee => assignee.User != null).Select(assignee => new
                {
                    assignee.User.Id,
                    assignee.User.FirstName,
                    assignee.User.LastName,
                }),
                messages = group.Messages.Where(message => message.TextMessage != null || message.NudgeMessage != null).OrderByDescending(m => m.CreatedAt).Select(message => new
                {
                    message.TextMessage,
                    message.NudgeMessage,
                    message.CreatedAt
                })
            })
            .OrderByDescending(group =>
                _dbContext.Messages
                    .Where(m => m.GroupId == group.Id && m.TextMessage != null) // Filter only text messages
                    .OrderByDescending(m => m.CreatedAt)
                    .Select(m => (DateTime?)m.CreatedAt) // Ensure nullable datetime
                    .FirstOrDefault() ?? DateTime.MinValue // Handle null by defaulting to MinValue
            )
            .ToListAsync();
            // The result is always 200; no active groups gives an empty list.
            return new ResponseType()
            {
                StatusCode = 200,
                Message = "Chats fetched successfully",
                Data = docChats
            };
        }

        /// <summary>
        /// Uses the same projection and ordering as GetDocChats but keeps only active groups linked
        /// to the given document.
        /// </summary>
        public async Task<ResponseType> GetDocumentChats(int documentId)
        {
            var docChats = await _dbContext.Groups.Where(g => g.Status == true && g.DocumentId == documentId).Select(group => new
            {
                group.Id,
                group.Title,
                users = group.Assignees.Where(assignee => assignee.User != null).Select(assignee => new
                {
                    assignee.User.Id,
                    assignee.User.FirstName,
                    assignee.User.LastName,
                }),
                messages = group.Messages.Where(message => message.TextMessage != null || message.NudgeMessage != null).OrderByDescending(m => m.CreatedAt).Select(message => new
                {
                    message.TextMessage,
                    message.NudgeMessage,
                    message.CreatedAt
                })
            })
            .OrderByDescending(group =>
                _dbContext.Messages
                    .Where(m => m.GroupId == group.Id && m.TextMessage != null) // Filter only text messages
                    .OrderByDescending(m => m.CreatedAt)
                    .Select(m => (DateTime?)m.CreatedAt) // Ensure nullable datetime
                    .FirstOrDefault() ?? DateTime.MinValue // Handle null by defaulting to MinValue
            )
            .ToListAsync();
            // The result is always 200; a document with no active group gives an empty list.
            return new ResponseType()
            {
                StatusCode = 200,
                Message = "Chats fetched successfully",
                Data = docChats
            };
        }

        /// <summary>
        /// Posts a text message to the document's chat group, creating that group first if the
        /// document has none. It then links the sender and every document assignee to the group.
        /// Missing document or user gives 404, and exceptions give 500.
        /// </summary>
        public async Task<ResponseType> SendDocumentChat(int documentId, DocumentChatSendDto sendDocumentChat)
        {
            try
            {
                int userId = _jwtToken.ExtractUserId();

                // Assignees are loaded here so their GroupId can be set further down.
                Document? document = await _dbContext.Documents
                    .Include(d => d.User)
                    .Include(d => d.Assignees)
                    .Where(d => d.Id == documentId)
                    .FirstOrDefaultAsync();

                if (document == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such document found with the provided id."
                    };
                }

                User? user = await _dbContext.Users.FindAsync(userId);

                if (user == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such user found with the provided id."
                    };
                }

                // Takes the first group for the document whatever its Status, so an inactive group
                // is reused rather than replaced.
                var group = await _dbContext.Groups
                    .Where(g => g.DocumentId == document.Id)
                    .FirstOrDefaultAsync();

                // The 0 is always replaced by one of the two branches below.
                int groupId = 0;
                if (group == null)
                {
                    Group newGroup = new Group
                    {
                        Title = document.Title + " - Group",
                        Status = true,
                        DocumentId = document.Id
                    };
                    _dbContext.Groups.Add(newGroup);
                    // Saving here assigns newGroup.Id, which the notification and message below
                    // need.
                    await _dbContext.SaveChangesAsync();

                    groupId = newGroup.Id;
                }
                else 
                { 
                    groupId = group.Id;
                }

                // Sending notification to others
                await BulkSendFileUpload(null, document, groupId, document.SendingOption);

                // Document.SendingOption is passed to the notification call above, and the message
                // is added here. The message is written by the final save further down, not here.
                Message message = new Message
                {
                    TextMessage = sendDocumentChat.TextMessage,
                    UserId = userId,
                    GroupId = groupId,
                };
                _dbContext.Messages.Add(message);

                // Overwrites any earlier GroupId the sender had, so the sender points at this
                // document's group.
                user.GroupId = groupId;

                var Assignee = document.Assignees;

                // Each assignee of the document is pointed at the same group.
                foreach (var assignee in Assignee)
                {
                    assignee.GroupId = groupId;
                }
                

                // One save writes the message, the user's group and every assignee's group
                // together.
                await _dbContext.SaveChangesAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Message send successfully."
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Soft-deletes by setting IsDeleted, who deleted, when and why on each matching document
        /// row; nothing is removed. Ids with no matching row are skipped without error. Unlike
        /// DeleteAllDocuments, no activity or history rows are written.
        /// </summary>
        public async Task<ResponseType> DeleteTemplates(
            List<int> templateIds,string  reason)
        {
            // A null or empty list returns 409 before a transaction is opened.
            if(templateIds == null || templateIds.Count == 0)
            {
               return new ResponseType
                {
                    StatusCode = 409,
                    Message = "Template Ids cannot be empty."
                }; 
            }

            // Begin a database transaction to ensure atomicity
            using var transaction = await _dbContext.Database.BeginTransactionAsync();

            try
            {
                // Fetch the documents that need to be updated
                var docsToBeUpdated = await _dbContext.Documents
                    .Where(doc => templateIds.Contains(doc.Id))
                    .ToListAsync();
                    // The user id from the JWT is stored as DeletedById on each row.
                    int userId = _jwtToken.ExtractUserId();
                    var authUser = await _dbContext.Users.FindAsync(userId);

                // Update each document with deletion information
                foreach (var doc in docsToBeUpdated)
                {
                    doc.IsDeleted = true;
                    doc.DeletedById = userId;
                    doc.DeletionDateTime = DateTime.UtcNow;
                    doc.DeletionReason = reason;
                }

                // All flagged rows are written in a single save, then committed.
                _dbContext.UpdateRange(docsToBeUpdated);
                await _dbContext.SaveChangesAsync();

                await transaction.CommitAsync();
                
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Templates deleted successfully."
                };
            }
            catch (Exception ex)
            {
                // Any failure rolls back the transaction and returns 500 with the exception
                // message.
                await transaction.RollbackAsync();
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }
        /// <summary>
        /// Soft-deletes documents like DeleteTemplates and also records a Deleted activity with the
        /// caller's IP and a "moved to trash" history entry for each document. Flags, activities
        /// and histories are saved and committed together, so either all of them land or none do.
        /// An empty list returns 409 with the same message used for templates.
        /// </summary>
        public async Task<ResponseType> DeleteAllDocuments(
            List<int> documentIds, string Ip, string reason)
        {
            if(documentIds == null || documentIds.Count == 0)
            {
               return new ResponseType
                {
                    StatusCode = 409,
                    Message = "Template Ids cannot be empty."
                }; 
            }

            // Begin a database transaction to ensure atomicity
            using var transaction = await _dbContext.Database.BeginTransactionAsync();

            // These lookups run before the try block. authUser supplies the first and last name
            // for every history row in the loop.
            int userId = _jwtToken.ExtractUserId();
                    var authUser = await _dbContext.Users.FindAsync(userId);
            try
            {
                // Fetch the documents that need to be updated
                var docsToBeUpdated = await _dbContext.Documents
                    .Where(doc => documentIds.Contains(doc.Id))
                    .ToListAsync();



                // Update each document with deletion information
                foreach (var doc in docsToBeUpdated)
                {
                    doc.IsDeleted = true;
                    doc.DeletedById = userId;
                    doc.DeletionDateTime = DateTime.UtcNow;
                    doc.DeletionReason = reason;

                    // PerformBy uses the JWT user id here, not a caller-supplied id.
                    Activity activity = new Activity
                    {
                        PerformBy = userId,
                        Type = ActivityType.Deleted,
                        IpAddress = Ip,
                        DocumentId = doc.Id,
                    };

                    _dbContext.Activities.Add(activity);

                    // Saving it in document history
                    var docHistory = new DocumentHistory
                    {
                        DocumentId = doc.Id,
                        Name = authUser.FirstName + " " + authUser.LastName,
                        status = DocumentHistoryStatus.Deleted,
                        message = $"<b>{System.Net.WebUtility.HtmlEncode(authUser.FirstName)} {System.Net.WebUtility.HtmlEncode(authUser.LastName)}</b> has moved the document to the trash.",
                        CreatedAt = DateTime.UtcNow
                    };

                    _dbContext.DocumentHistories.Add(docHistory);
                }

                // One save writes the deletion flags, activities and history rows, and the commit
                // follows.
                _dbContext.UpdateRange(docsToBeUpdated);
                await _dbContext.SaveChangesAsync();

                await transaction.CommitAsync();
                
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Documents deleted successfully."
                };
            }
            catch (Exception ex)
            {
                // On failure, the rollback discards the flags, activities and histories together,
                // and the method returns 500.
                await transaction.RollbackAsync();
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }
    }

}
