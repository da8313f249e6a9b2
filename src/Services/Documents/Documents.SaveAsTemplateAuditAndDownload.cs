/*
 * Implements three document operations: copying a document into a new draft template, listing a
 * document's history in the caller's timezone, and producing signed download links. SaveAsTemplate
 * runs inside one database transaction and copies the document, its settings, assignees, files,
 * overlays and attachments, saving after each child so generated Ids are available to the next
 * step. AuditTrail reads history rows, newest first, and shifts their times. DownloadDocument
 * writes a history entry and then returns one signed URL: the manual upload, a cached merged PDF,
 * or a newly merged PDF built from each file's best available version. All three share _dbContext,
 * _jwtToken and _googleStorage.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.Configurations.DataAccess;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Models;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using e_signature_dotnet.SignalRChatHub;
using Microsoft.AspNetCore.SignalR;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using e_signature_dotnet.src.Models;
using Microsoft.AspNetCore.Http.Features;
using e_signature_dotnet.src.Utils.GoogleStorage;
using static System.DateTime;
using System.Threading.Tasks;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        public async Task<ResponseType> SaveAsTemplate(int id, string ip)
        {
            // Every SaveChangesAsync below runs inside this transaction, so the rollbacks on the
            // not-found and exception paths undo all rows already inserted for the copy.
            var transaction = await _dbContext.Database.BeginTransactionAsync();

            try
            {
                // Extract userId claim
                int userId = _jwtToken.ExtractUserId();
                var user = await _dbContext.Users.FindAsync(userId);

                // Overlays are loaded with their Assignee so the overlay step can find each
                // assignee's position in currentDocument.Assignees and map it to the new contact.
                var currentDocument = await _dbContext.Documents
                    .Where(doc => doc.Id == id)
                    .Include(doc => doc.Files)
                        .ThenInclude(f => f.Overlays)
                            .ThenInclude(doc=>doc.Assignee)
                    .Include(doc => doc.Assignees)
                    .Include(doc => doc.DocumentSetting)
                    .Include(doc => doc.Attachments)
                    .FirstOrDefaultAsync();

                if (currentDocument == null)
                {
                    // Rollback the transaction if document is not found
                    await transaction.RollbackAsync();
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Document not found."
                    };
                }

                // The copy is always a Draft Template owned by the caller, not the original
                // creator. ToObject on the entry's CurrentValues builds a separate DocumentSetting
                // instance carrying the same property values.
                var duplicatedDocument = new e_signature_dotnet.Models.Document
                {
                    Title = currentDocument.Title,
                    Type =  DocumentType.Template,
                    Status = DocumentStatus.Draft,
                    Date = currentDocument.Date,
                    AttachmentVideo = currentDocument.AttachmentVideo,
                    AttachmentLink = currentDocument.AttachmentLink,
                    EmailMessage = currentDocument.EmailMessage,
                    EmailSubject = currentDocument.EmailSubject,
                    IsDeleted = currentDocument.IsDeleted,
                    whome = currentDocument.whome,
                    CreatorId = userId,
                    SendingOption = currentDocument.SendingOption,
                    DocumentSetting = currentDocument.DocumentSetting == null ? null : (DocumentSetting)_dbContext.Entry(currentDocument.DocumentSetting).CurrentValues.ToObject(),
                    WorkspaceId = currentDocument.WorkspaceId,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAd = DateTime.UtcNow
                };
                // Zeroing the key and foreign key makes EF insert a new settings row linked
                // through the navigation, instead of reusing the original row's key.
                if (duplicatedDocument.DocumentSetting != null) { duplicatedDocument.DocumentSetting.Id = 0; duplicatedDocument.DocumentSetting.DocumentId = 0; }

                _dbContext.Documents.Add(duplicatedDocument);
                // This save is needed before anything else because the generated
                // duplicatedDocument.Id feeds the notification, activity, history and every child
                // row.
                await _dbContext.SaveChangesAsync();

                // The status is broadcast to every connected client, not only the caller, and it
                // is sent before the transaction commits.
                await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload
                {
                    DocId = duplicatedDocument.Id,
                    Status = duplicatedDocument.Status,
                    StringStatus = duplicatedDocument.Status.ToString()
                });

                var activity = new Activity
                {
                    IpAddress = ip,
                    DocumentId = duplicatedDocument.Id,
                    Type = ActivityType.Created,
                    PerformBy = userId,
                    CreatedAt = DateTime.UtcNow
                };


                  // Names and title are HTML-encoded because the message is stored with embedded
                  // markup.
                  var documentHistory = new DocumentHistory
                {
                    DocumentId = duplicatedDocument.Id,
                    Name = user != null ? user.FirstName + " " + user.LastName: "",
                    status = DocumentHistoryStatus.Uploaded,
                    message = $"<b>{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has saved document as template with title <b>{System.Net.WebUtility.HtmlEncode(duplicatedDocument.Title)}</b>.",
                    CreatedAt = DateTime.UtcNow,
                } ;

                 _dbContext.DocumentHistories.Add(documentHistory);

                _dbContext.Activities.Add(activity);

                // Labels follow the enumeration order of currentDocument.Assignees, for example
                // the third assignee becomes "Contact 3". The overlay step rebuilds the same label
                // from that same order to find the new contact.
                int contactNumber = 0;

                foreach (var existingContact in currentDocument.Assignees)
                {
                    // Email is cleared and Status set to null, so the template keeps only role
                    // placeholders plus settings such as color, authorization and indexing.
                    var newContact = new Assignee
                    {
                        SenderOrReciver = existingContact.SenderOrReciver,
                        Email = string.Empty,
                        Label = $"Contact {contactNumber + 1}",
                        Color = existingContact.Color,
                        Status = null,
                        IsNotification = existingContact.IsNotification,
                        Authorization = existingContact.Authorization,
                        Indexing = existingContact.Indexing,
                        DocumentId = duplicatedDocument.Id
                    };

                    _dbContext.Assignees.Add(newContact);

                    // Save changes to generate Assignee Ids
                    await _dbContext.SaveChangesAsync();

                    contactNumber++;
                }

                foreach (var existingFile in currentDocument.Files)
                {
                    // The new file reuses the original FileContent value, so both documents refer
                    // to the same stored content and nothing is duplicated in storage.
                    var newFile = new e_signature_dotnet.Models.File
                    {
                        Title = existingFile.Title,
                        Size = existingFile.Size,
                        FileContent = existingFile.FileContent,
                        Index = existingFile.Index,
                        DocumentId = duplicatedDocument.Id
                    };

                    _dbContext.Files.Add(newFile);

                    // Save changes to generate File Ids
                    await _dbContext.SaveChangesAsync();

                    int totalOverlays = 0;

                    // Overlays are keyed by email, or by label when the email is empty. Copying
                    // then runs group by group, so insertion order follows the grouping rather
                    // than the original overlay order.
                    Dictionary<string, int> existingOverlays = existingFile.Overlays
                        .GroupBy(overlay => overlay.Email != "" ? overlay.Email : overlay.Label)
                        .ToDictionary(group => group.Key, group => group.Count());

                    int overlayNumber = 0;
                    // The caller is looked up once per file. isChecked then allows at most one
                    // decrement of overlayNumber per file, for the first unassigned overlay
                    // carrying the caller's email.
                    int currentUserId = _jwtToken.ExtractUserId();
                    User? muser = await _dbContext.Users.FirstOrDefaultAsync(x => x.Id == currentUserId);
                    bool isChecked = false;

                    foreach (var overlayGroup in existingOverlays)
                    {
                        // Uses the same key expression as the grouping above, so each overlay
                        // falls into exactly one group.
                        List<Overlay> overlaysWithSameEmail = existingFile.Overlays
                            .Where(eo => (eo.Email != "" ? eo.Email : eo.Label) == overlayGroup.Key)
                            .ToList();

                        foreach (var existingOverlay in overlaysWithSameEmail)
                        {
                            totalOverlays++;

                            var newOverlay = new Overlay();

                            if (existingOverlay.Assignee != null)
                            {
                                // Rebuilds the copied contact's label from the original assignee's
                                // position. For example, the second assignee gives IndexOf 1,
                                // which is "Contact 2" within the new document. If the assignee is
                                // not in the list, IndexOf returns -1 and the label is "Contact
                                // 0". No contact has that label, so the overlay gets an empty
                                // label and a null AssigneeId.
                                Assignee? matchingAssignee = await _dbContext.Assignees.Where(assignee => assignee.Label == $"Contact {currentDocument.Assignees.ToList().IndexOf(existingOverlay.Assignee) + 1}" && assignee.DocumentId == duplicatedDocument.Id).FirstOrDefaultAsync();

                                Assignee? assigneeToUse = matchingAssignee;

                                newOverlay = new Overlay
                                {
                                    PositionX = existingOverlay.PositionX,
                                    IsRequired = existingOverlay.IsRequired,
                                    IsMultilines = existingOverlay.IsMultilines,
                                    PositionY = existingOverlay.PositionY,
                                    Height = existingOverlay.Height,
                                    Width = existingOverlay.Width,
                                    Email = "",
                                    Label = assigneeToUse?.Label ?? "",
                                    PageNo = existingOverlay.PageNo,
                                    OverlayType = existingOverlay.OverlayType,
                                    TextDescription = existingOverlay.TextDescription,
                                    IsChecked = existingOverlay.IsChecked,
                                    OverlayDate = existingOverlay.OverlayDate,
                                    FileId = newFile.Id,
                                    AssigneeId = assigneeToUse?.Id
                                };
                            }
                            else
                            {
                                // Overlays with no assignee keep their email and are labelled
                                // "Me".
                                newOverlay = new Overlay
                                {
                                    PositionX = existingOverlay.PositionX,
                                    IsRequired = existingOverlay.IsRequired,
                                    IsMultilines = existingOverlay.IsMultilines,
                                    PositionY = existingOverlay.PositionY,
                                    Height = existingOverlay.Height,
                                    Width = existingOverlay.Width,
                                    Email = existingOverlay.Email,
                                    Label = "Me",
                                    PageNo = existingOverlay.PageNo,
                                    OverlayType = existingOverlay.OverlayType,
                                    TextDescription = existingOverlay.TextDescription,
                                    IsChecked = existingOverlay.IsChecked,
                                    OverlayDate = existingOverlay.OverlayDate,
                                    FileId = newFile.Id
                                };

                                if (muser != null && muser.Email == existingOverlay.Email && !isChecked)
                                {
                                    overlayNumber--;
                                    isChecked = true;
                                }
                            }
                            _dbContext.Overlays.Add(newOverlay);
                            // Each overlay is saved on its own, still inside the outer
                            // transaction.
                            await _dbContext.SaveChangesAsync();
                        }
                        overlayNumber++;
                    }
                }

                // Attachments are copied by FilePath, so the template points at the same stored
                // files.
                if (currentDocument.Attachments.Any())
                {
                    foreach (var existingFile in currentDocument.Attachments)
                    {
                        var newFile = new Attachment
                        {
                            FilePath = existingFile.FilePath,
                            Name = existingFile.Name,
                            DocumentId = duplicatedDocument.Id,
                            FileType = existingFile.FileType
                        };

                        _dbContext.Attachments.Add(newFile);

                        // Save changes to generate Attachment Ids
                        await _dbContext.SaveChangesAsync();
                    }
                }

                // Commit the transaction if everything is successful
                await transaction.CommitAsync();

                // Data carries the new template's Id. The commit above has already made every
                // inserted row permanent.
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "document saved as template successfully.",
                    Data = duplicatedDocument.Id
                };
            }
            catch (Exception ex)
            {
                // Undoes every insert made so far and returns the exception message as the
                // response text.
                await transaction.RollbackAsync();

                return new ResponseType
                {
                    StatusCode = 500,
                    Message = $"{ex.Message}"
                };
            }
        }

        public async Task<ResponseType> AuditTrail(int documentId)
        {
            try
            {
                // Loads the document's history newest first, including the related assignee for
                // each entry.
                List<DocumentHistory> auditTrail = await _dbContext.DocumentHistories
                    .Where(x => x.DocumentId == documentId)
                    .Include(x=>x.Assignee)
                    .OrderByDescending(x => x.CreatedAt)
                    .ToListAsync();
                // An empty history returns 404, even when the document itself exists.
                if (auditTrail.Count == 0)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Data not found."
                    };
                }
                else
                {
                    int userId = _jwtToken.ExtractUserId();
                    User? user = await _dbContext.Users.Where(user => user.Id == userId).FirstOrDefaultAsync();
                    // The timezone is resolved from the caller and their active organization, so
                    // different users can see different local times for the same entry.
                    var timeZone = await TimezoneHelper.GetTimezone(userId, user.ActiveOrganizationId,_dbContext);
                    foreach (var entry in auditTrail)
                    {
                        // Only the loaded objects are changed. This method never calls
                        // SaveChangesAsync, so the stored UTC values are not rewritten here.
                        entry.CreatedAt = TimezoneHelper.ConvertToLocalTime(entry.CreatedAt, timeZone);
                    }
                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Data found.",
                        Data = auditTrail.OrderByDescending(x=>x.CreatedAt)
                    };
                }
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
        /// Any type other than "download" records a Forword history status with a blank name, and
        /// for non-manual documents uses the "finalized" message.
        /// </summary>
        public async Task<ResponseType> DownloadDocument(int documentId, string type = "download")
        {
            try
            {
                var document = await _dbContext.Documents
                                      .Where(d => d.Id == documentId)
                                      .Include(d => d.User)
                                      .Include(d => d.Files)
                        .ThenInclude(f => f.Overlays)
                            .ThenInclude(d=>d.Signature)
                                      .FirstOrDefaultAsync();

                if (document == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such document found with the provided id."
                    };
                }
                var user = document.User;
                // Manually completed documents skip all merging and return a signed URL for
                // MannualUploadedFile. Their history message says "downloaded" whatever the type
                // is.
                if (document.Status == DocumentStatus.ManualCompleted)
                {
                    var documentHistory = new DocumentHistory
                    {
                        DocumentId = document.Id,
                        Name = type == "download" ? user.FirstName + " " + user.LastName : "",
                        status = type == "download" ? DocumentHistoryStatus.Downloaded : DocumentHistoryStatus.Forword,
                        message = $"<b>{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has downloaded Document copy.",
                        CreatedAt = DateTime.UtcNow,
                    };

                    _dbContext.DocumentHistories.Add(documentHistory);
                    await _dbContext.SaveChangesAsync();

                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Document files retrieved successfully.",
                        Data = new string[] { await _googleStorage.GenerateSignedUrl(document.MannualUploadedFile, 30) }
                    };
                }
                // For other documents, a history entry is written only when the owning user was
                // loaded.
                if(user != null)
                {
                    var documentHistory = new DocumentHistory
                    {
                        DocumentId = document.Id,
                        Name = type == "download" ? user.FirstName + " " + user.LastName : "",
                        status = type == "download" ? DocumentHistoryStatus.Downloaded : DocumentHistoryStatus.Forword,
                        message = type == "download" ?  $"<b>{user.FirstName} {user.LastName}</b> has downloaded finalized Document copy." : "The document has been finalized.",
                        CreatedAt = DateTime.UtcNow,
                    };

                    _dbContext.DocumentHistories.Add(documentHistory);
                    await _dbContext.SaveChangesAsync();
                }
                // A stored merged file is reused whenever one exists. Null, empty and the string
                // "false" are all treated as no merged file.
                if(document.MergerdFiles != null && document.MergerdFiles != "" && document.MergerdFiles != "false")
                {
                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Document files retrieved successfully!",
                        Data = new string[] { await _googleStorage.GenerateSignedUrl(document.MergerdFiles, 30) }
                    };
                }

                // Configured folder passed to SaveFinalizedCaseToServer for both single rendered
                // files and the merged result.
                var finalizedPath = _configuration["FilePaths:Files"];
                List<string> filesList = new List<string>();
                // Each file contributes one URL: its signed copy if present, otherwise a freshly
                // rendered copy when it has overlays, otherwise its original content.
                foreach (var file in document.Files)
                {
                    if (file.SignedFileContent != null && file.SignedFileContent != "" && file.SignedFileContent != "false")
                    {
                        string data = await _googleStorage.GenerateSignedUrl(file.SignedFileContent, 30);
                        filesList.Add(data);
                    }
                    else if (file.Overlays.Count > 0)
                    {
                        // The rendered PDF is uploaded and its location saved as
                        // SignedFileContent, so later downloads take the first branch for this
                        // file instead of rendering again.
                        string outputFilePath = await WriteTextOnPdf(file.Overlays);
                        _logger.LogError("Download Document::::: Processing File with ID -> " + file.Id.ToString());
                        string url = await SaveFinalizedCaseToServer(outputFilePath, finalizedPath);
                        file.SignedFileContent = url;
                        await _dbContext.SaveChangesAsync();
                        string data = await _googleStorage.GenerateSignedUrl(file.SignedFileContent, 30);
                        filesList.Add(data);
                    }
                    else
                    {
                        // Files with neither a signed copy nor overlays are added in their
                        // original form.
                        filesList.Add(await _googleStorage.GenerateSignedUrl(file.FileContent, 30));
                    }
                }
                if (!filesList.Any())
                {
                    foreach (var file in document.Files)
                    {
                        string url = await _googleStorage.GenerateSignedUrl(file.FileContent, 30);
                        filesList.Add(url);
                    }
                }
                try
                {
                    // Builds one PDF in a temporary local path by appending every page of every
                    // URL in filesList, in list order. PdfReader pages are numbered from 1.
                    var newpath = GetRandomTempFilePath();
                    using (var fileStream = new FileStream(newpath, FileMode.Create))
                    {
                        var doc = new iTextSharp.text.Document();
                        var pdfCopy = new iTextSharp.text.pdf.PdfCopy(doc, fileStream);
                        doc.Open();

                        foreach (var filePath in filesList)
                        {
                            var reader = new iTextSharp.text.pdf.PdfReader(filePath);
                            for (var i = 1; i <= reader.NumberOfPages; i++)
                            {
                                var page = pdfCopy.GetImportedPage(reader, i);
                                pdfCopy.AddPage(page);
                            }
                            reader.Close();
                        }

                        // The document is closed before upload so the merged PDF is complete. The
                        // using block then closes the file stream.
                        doc.Close();
                    }
                    _logger.LogError("Download Document Merging files ::::: Processing File with ID -> ");
                    string url = await SaveFinalizedCaseToServer(newpath, finalizedPath);
                    // Storing the uploaded location lets the next call return early through the
                    // cached merged-file check.
                    document.MergerdFiles = url;
                    await _dbContext.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error merging PDFs: " + ex.Message);
                    return new ResponseType
                    {
                        StatusCode = 500,
                        Message = ex.Message
                    };
                }

                // Returns the merged PDF as a single signed URL, generated with the same argument
                // 30 used for every other link in this method.
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Document files retrieved successfully.",
                    Data = new string[] { await _googleStorage.GenerateSignedUrl(document.MergerdFiles, 30) }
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



    }

}
