/*
 * Cancels or duplicates a document, each inside one database transaction on the shared _dbContext,
 * so every SaveChangesAsync in a call commits or rolls back together. Cancelling marks the
 * document Cancelled and broadcasts the status over SignalR. It then queues a background
 * notification and merges the document's files into one stored PDF, whose location goes into a
 * history entry. Last, it clears all signer progress through ResetAssigneesAndOverlays before
 * committing. Duplicating copies the document, its settings, assignees, files, file links,
 * overlays and attachments into a new Draft, writes history on both documents and returns the new
 * id.
 */
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using e_signature_dotnet.SignalRChatHub;
using e_signature_dotnet.src.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.src.DTO.Documents;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using iTextSharp.text.pdf;
using System.IO;
using System.Security.Cryptography;
using iTextSharp.text;
using System.Linq;
using System.Threading.Tasks;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.src.Services.NotificationServices;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        /// <summary>
        /// Cancel document by owner
        /// </summary>
        public async Task<ResponseType> CancelDocument(int documentId, CancelationDto dto)
        {
            // Opened before any read so that the status change, the history entry and the reset
            // are all undone by the rollbacks below if a later step fails.
            var transaction = await _dbContext.Database.BeginTransactionAsync();

            try
            {
                // If no user row matches this id, the name concatenation below throws and the
                // catch returns 500.
                int userId = _jwtToken.ExtractUserId();
                var user = await _dbContext.Users.FindAsync(userId);

                string authUserName = user.FirstName + " " + user.LastName;

                // Files with their Overlays, and Assignees, are included because both
                // MergedSignedFileContent and ResetAssigneesAndOverlays walk these collections on
                // this same instance.
                var document = await _dbContext.Documents
                            .Where(d => d.Id == documentId)
                            .Include(d => d.Files)
                            .ThenInclude(f => f.Overlays)
                            .Include(d => d.Assignees)
                            .FirstOrDefaultAsync();

                if (document == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such document found with the provided id."
                    };
                }

                // Only Completed is refused. A document that is already Cancelled passes again,
                // gets another history entry and is reset again.
                if (document.Status == DocumentStatus.Completed)
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "Completed documents cannot be canceled."
                    };
                }

                document.Status = DocumentStatus.Cancelled;

                _dbContext.Documents.Update(document);
                // The status is saved first, inside the transaction, so the broadcast and the
                // history entry below see the new state.
                await _dbContext.SaveChangesAsync();

                // Send SignalR notification for document cancellation
                await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload
                {
                    DocId = document.Id,
                    Status = document.Status,
                    StringStatus = document.Status.ToString()
                });

                // Create notification in background to avoid blocking API response
                _ = Task.Run(async () =>
                {
                    // This runs detached from the request, so the response never waits on it. A
                    // failure here is only logged and cannot change the result or the transaction.
                    // It reads document after this method may have returned.
                    try
                    {
                        // Without a notification helper no notification is made, and nothing
                        // reports that.
                        if (_notificationHelper != null)
                        {
                            await _notificationHelper.CreateDocumentNotificationAsync(
                                document.Id,
                                document.WorkspaceId,
                                NotificationType.DocumentCancelled,
                                document.Title
                            );
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to create notification for cancelled document {DocumentId}", document.Id);
                    }
                });

                // Returns the stored merged file location, or the literal "false" if merging
                // failed, and that value is written to FilePath as is. It also sets MergerdFiles
                // and may set SignedFileContent on files; the save below persists both.
                var mergedFile = await MergedSignedFileContent(document);

                // Add the document to history
                var documentHistory = new DocumentHistory
                {
                    DocumentId = document.Id,
                    Name = authUserName,
                    status = DocumentHistoryStatus.Cancelled,
                    message = $"<b>{WebUtility.HtmlEncode(authUserName)}</b> has cancelled this document.",
                    reason = dto.Message ?? "",
                    CreatedAt = DateTime.UtcNow,
                    FilePath = mergedFile
                };

                _dbContext.DocumentHistories.Add(documentHistory);
                await _dbContext.SaveChangesAsync();

                // The reset catches its own exceptions and reports false. Here that rolls back
                // everything, including the Cancelled status and the history entry.
                if (!await ResetAssigneesAndOverlays(document))
                {
                    await transaction.RollbackAsync();
                    return new ResponseType
                    {
                        StatusCode = 500,
                        Message = "The document could not be cancelled, please try again."
                    };
                }

                await transaction.CommitAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Document has been cancelled successfully."
                };
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while collecting files in
                // MergedSignedFileContent, rolls back all saved changes and returns the exception
                // message as a 500.
                await transaction.RollbackAsync();

                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Reset Document ( Delete all appendages of recepiants )
        /// </summary>
        private async Task<bool> ResetAssigneesAndOverlays(e_signature_dotnet.Models.Document document)
        {
            // Clears what signers filled in: assignee Status and each overlay's signature, text,
            // date, check state and IP address. Position, type and assignee link are kept, so the
            // layout survives. It returns false rather than throwing.
            try
            {
                // Get the assignees and overlays related to the document
                var assignees = document.Assignees.ToList();
                // Overlays from all files are flattened into one list. For example, two files with
                // 3 and 4 overlays give 7.
                var overlays = document.Files.SelectMany(x => x.Overlays).ToList();

                // If there are assignees, update their status to null
                if (assignees.Any())
                {
                    assignees.ForEach(x => x.Status = null);
                }

                // If there are overlays, reset their properties
                if (overlays.Any())
                {
                    foreach (var overlay in overlays)
                    {
                        overlay.SignatureId = null;
                        overlay.OverlayText = null;
                        overlay.OverlayDate = null;
                        overlay.IsChecked = null;
                        overlay.IpAddress = null;
                    }
                }

                // Update the document state
                _dbContext.Entry(document).State = EntityState.Modified;

                // Update the state of each assignee
                foreach (var assignee in document.Assignees)
                {
                    // Marking each entity Modified makes EF write all of its columns on the save
                    // below, not only the ones changed above.
                    _dbContext.Entry(assignee).State = EntityState.Modified;
                }

                // Update the state of each overlay in the document's files
                foreach (var overlay in document.Files.SelectMany(x => x.Overlays))
                {
                    _dbContext.Entry(overlay).State = EntityState.Modified;
                }

                // Save all changes to the database
                await _dbContext.SaveChangesAsync();

                // Return true if the operation is succesful
                return true;
            }
            catch (Exception)
            {
                // Return false if there is an exception
                return false;
            }
        }


        /// <summary>
        /// Builds one PDF from all of the document's files, in the order of Files. For each file it
        /// picks a source: its stored signed content if present; otherwise a PDF rendered from its
        /// overlays, which is stored first; otherwise the original FileContent. Errors while
        /// collecting sources propagate to the caller, and only the merge and upload step returns
        /// "false".
        /// </summary>
        private async Task<string> MergedSignedFileContent(e_signature_dotnet.Models.Document document)
        {

            // Configured target passed to SaveFinalizedCaseToServer for both the per-file rendered
            // PDFs and the merged result.
            string finalizedPath = _configuration["FilePaths:Files"];
            var filesList = new List<string>();
            // Collect signed download URLs for the files
            foreach (var file in document.Files)
            {
                // Check if the 'SignedFileContent' property is not empty and not false
                if (file.SignedFileContent != null && file.SignedFileContent != "" && file.SignedFileContent != "false")
                {
                    // Add the signed url for the file content to the list of files
                    var firebaseUrl = await _googleStorage.GenerateSignedUrl(file.SignedFileContent, 30, false);
                    // A SignedFileContent that is null, empty or the literal "false" counts as
                    // unsigned and falls through to the branches below. "false" is also the
                    // failure value this method returns.
                    filesList.Add(firebaseUrl);
                }
                else if (file.Overlays.Count > 0)
                {
                    // The overlay values are drawn onto the file, and the output is handed to
                    // SaveFinalizedCaseToServer.
                    var pdfOutput = await WriteTextOnPdf(file.Overlays);

                    _logger.LogError("Download Document::::: Processing File with ID -> " + file.Id.ToString());

                    string finalSignedPdf = await SaveFinalizedCaseToServer(pdfOutput, finalizedPath);

                    // The rendered result is cached on the file, so later merges take the first
                    // branch. The save runs inside any transaction open on _dbContext, so a cancel
                    // rollback also undoes it.
                    file.SignedFileContent = finalSignedPdf;
                    await _dbContext.SaveChangesAsync();

                    // Add the final signed pdf to the list of files
                    var firebaseUrl = await _googleStorage.GenerateSignedUrl(file.SignedFileContent, 30, false);
                    filesList.Add(firebaseUrl);
                }
                else
                {
                    // Add the path of the original file to the list of files
                    filesList.Add(await _googleStorage.GenerateSignedUrl(file.FileContent, 30, false));
                }
            }

            // Only the merge and the upload are guarded. On failure the method logs the message
            // and returns "false".
            try
            {
                // Create a random temp file path to store the merged pdf
                var filePath = GetRandomTempFilePath();

                // Write the merged files to the temp file path on the server
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    var pdfDoc = new iTextSharp.text.Document();
                    var pdfCopy = new PdfCopy(pdfDoc, stream);
                    // PdfCopy needs the document opened before pages are added, and closed before
                    // the stream is disposed, or the file is incomplete.
                    pdfDoc.Open();

                    foreach (var file in filesList)
                    {
                        // Each source is read from its signed URL rather than from a local file.
                        var reader = new PdfReader(file);

                        // iText page numbers start at 1. Files of 2 and 3 pages give a 5-page
                        // merged PDF with the first file's pages first.
                        for (var i = 1; i <= reader.NumberOfPages; i += 1)
                        {
                            var page = pdfCopy.GetImportedPage(reader, i);
                            pdfCopy.AddPage(page);
                        }

                        // Each reader is closed once its pages are copied, so sources are not all
                        // held open at the same time.
                        reader.Close();
                    }

                    pdfDoc.Close();
                }

                // Save the merged file
                _logger.LogError("Download Document Merging files ::::: Processing File with ID -> ");
                string finalSignedPdf = await SaveFinalizedCaseToServer(filePath, finalizedPath);
                // Set only in memory. CancelDocument persists it with its next SaveChangesAsync.
                document.MergerdFiles = finalSignedPdf;
                return finalSignedPdf;
            }
            catch (Exception ex)
            {
                // Log the error
                _logger.LogError("Error inside (MergedSignedFileContent): ------------------- ");
                _logger.LogError(ex.Message);

                return "false";
            }
        }

        /// <summary>
        /// Duplicate Document
        /// </summary>
        public async Task<ResponseType> DuplicateDocument(DocumentDuplicateDto dto)
        {
            // Many saves run inside this one transaction. The intermediate saves are needed
            // because the database generates the Ids of the new document, assignees and files, and
            // the next rows use them as foreign keys.
            var transaction = await _dbContext.Database.BeginTransactionAsync();

            try
            {
                // Fetching the current user from the database
                int userId = _jwtToken.ExtractUserId();
                // A missing user throws later when its fields are read, which the catch turns into
                // a 500.
                var user = await _dbContext.Users.FindAsync(userId);

                // Fetching the current document to be duplicated
                var currentdocument = await _dbContext.Documents
                .IgnoreQueryFilters()
                .Where(doc => doc.Id == dto.Id)
                .Include(doc => doc.Files)
                    .ThenInclude(f => f.Overlays)
                .Include(doc => doc.Files)
                    .ThenInclude(query => query.FileLinks)
                .Include(doc => doc.Assignees)
                .Include(doc => doc.DocumentSetting)
                .Include(doc => doc.Attachments) // Ensure the Attachments collection is loaded
                .FirstOrDefaultAsync();

                // Null check for the current document
                if (currentdocument == null)
                {
                    // The query above ignores any global query filters, so rows those filters
                    // would hide are still found. Only an id with no row gives 404.
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "document not found."
                    };
                }
                // Fetching user's selected workspace and post that the title for the duplicate document will be dynamically generated.
                int currentWorkspaceId = 0;
                // The selected workspace only feeds the clone title. When none is selected, 0 is
                // passed. The duplicate itself gets the source document's WorkspaceId.
                var currentWorkspace = await _dbContext.UserWorkspaces
                    .Where(uw => uw.IsSelected == true && uw.UserId == userId)
                    .FirstOrDefaultAsync();

                if (currentWorkspace != null)
                {
                    currentWorkspaceId = currentWorkspace.WorkspaceId;
                }

                // Generating a dynamic clone title for the duplicate document
                var cloneTitle = await GenerateCloneTitleAsync(currentdocument.Title, currentWorkspaceId);
                // Creating a duplicate document instance
                var duplicatedDocument = new e_signature_dotnet.Models.Document
                {
                    Title = cloneTitle,
                    Type = DocumentType.Document,
                    Status = DocumentStatus.Draft,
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
                    CreatorId = currentdocument.CreatorId,
                    InitiatorId = user.Id,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAd = null,
                    Origin = dto.From.ToLower() == "template" ? DocumentType.Template : DocumentType.Document
                };
                // Adding the duplicate document to the database
                _dbContext.Documents.Add(duplicatedDocument);
                // Saved at once so that duplicatedDocument.Id exists for the settings, assignees,
                // files and history below. The copy is always of Type Document and Draft. Origin
                // is Template only when dto.From equals "template" in any case, and a null From
                // throws.
                await _dbContext.SaveChangesAsync();

                // Send SignalR notification for document duplication
                await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload
                {
                    DocId = duplicatedDocument.Id,
                    Status = duplicatedDocument.Status,
                    StringStatus = duplicatedDocument.Status.ToString()
                });

                // The setting is loaded again by DocumentId rather than taken from the included
                // one. The listed fields are copied into a new row owned by the duplicate.
                if (currentdocument.DocumentSetting != null)
                {

                    // Fetch the document setting using FirstOrDefaultAsync to ensure the return type is Task<DocumentSetting> without using .Result
                    var documentSettingAssignee = await _dbContext.DocumentSettings.Where(x => x.DocumentId == currentdocument.Id).FirstOrDefaultAsync();
                    // Check if the setting is not null
                    if (documentSettingAssignee != null)
                    {
                        // Create a new instance of DocumentSetting
                        var documentSetting = new DocumentSetting
                        {
                            expireAfter = documentSettingAssignee.expireAfter,
                            ReminderInterval = documentSettingAssignee.ReminderInterval,
                            ReminderMedium = documentSettingAssignee.ReminderMedium,
                            StatusNotificationMedium = documentSettingAssignee.StatusNotificationMedium,
                            ChatNotificationMedium = documentSettingAssignee.ChatNotificationMedium,
                            DocumentShare = documentSettingAssignee.DocumentShare,
                            SignatureDelegation = documentSettingAssignee.SignatureDelegation,
                            DownloadUnsignedDocument = documentSettingAssignee.DownloadUnsignedDocument,
                            DownloadAttachment = documentSettingAssignee.DownloadAttachment,
                            AddAttachment = documentSettingAssignee.AddAttachment,
                            DocumentId = duplicatedDocument.Id,

                        };
                        // Add the document setting to the database and save changes
                        _dbContext.DocumentSettings.Add(documentSetting);
                        await _dbContext.SaveChangesAsync();
                    }
                }

                // Duplicating assignees for the new document

                var assigneesList = currentdocument.Assignees.Select(a => new Assignee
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

                _dbContext.Assignees.AddRange(assigneesList);
                // This save gives every copied assignee its Id. The overlay loop later reads those
                // Ids from these same objects.
                await _dbContext.SaveChangesAsync();


                foreach (var file in currentdocument.Files)
                {
                    // Only the original FileContent is copied, not SignedFileContent or merged
                    // output, so the duplicate starts from the unsigned file.
                    var fileobj = new e_signature_dotnet.Models.File
                    {
                        DocumentId = duplicatedDocument.Id,
                        Title = file.Title,
                        Size = file.Size,
                        FileContent = file.FileContent,
                        Index = file.Index,
                    };
                    _dbContext.Files.Add(fileobj);
                    // Each file is saved on its own so that fileobj.Id is known before its links
                    // and overlays point to it.
                    await _dbContext.SaveChangesAsync();

                    // Links keep their page, size, position and label, and are saved with the
                    // overlays at the end of this file's pass.
                    foreach (FileLink s in file.FileLinks)
                    {
                        var fileLinkobj = new FileLink();
                        fileLinkobj.Link = s.Link;
                        fileLinkobj.PageNo = s.PageNo;
                        fileLinkobj.Height = s.Height;
                        fileLinkobj.Width = s.Width;
                        fileLinkobj.Top = s.Top;
                        fileLinkobj.Left = s.Left;
                        fileLinkobj.Label = s.Label;
                        fileLinkobj.FileId = fileobj.Id;
                        _dbContext.FileLinks.Add(fileLinkobj);

                    }
                    // Duplicating overlays for each file in the new document

                    foreach (var o in file.Overlays)
                    {
                        // An overlay with a Label goes to the copied assignee with the same Label,
                        // and one without a Label goes to the assignee with the same Email. The
                        // first match wins. For example, an overlay labelled "Signer 1" binds to
                        // the copy of the assignee labelled "Signer 1", and with no match
                        // AssigneeId stays unset.
                        var oldAssignee = assigneesList.Where(a => o.Label != null ? a.Label == o.Label : a.Email == o.Email).FirstOrDefault();

                        var overlayobj = new e_signature_dotnet.Models.Overlay();
                        if (oldAssignee != null)
                        {
                            overlayobj.AssigneeId = oldAssignee.Id;
                        }
                        overlayobj.PositionX = o.PositionX;
                        overlayobj.Label = o.Label;
                        overlayobj.IsRequired = o.IsRequired;
                        // Only layout is kept. Multiline, checked state, text, date, description
                        // and signature are reset, so the copy holds no filled-in values.
                        overlayobj.IsMultilines = false;
                        overlayobj.PositionY = o.PositionY;
                        overlayobj.Height = o.Height;
                        overlayobj.Width = o.Width;
                        overlayobj.PageNo = o.PageNo;
                        overlayobj.OverlayType = o.OverlayType;
                        overlayobj.TextDescription = null;
                        overlayobj.IsChecked = false;
                        overlayobj.OverlayDate = null;
                        overlayobj.OverlayText = null;
                        // An overlay labelled "Me" takes the duplicating user's email instead of
                        // the source overlay's email.
                        overlayobj.Email = o.Label == "Me" ? user.Email : o.Email;
                        overlayobj.Signature = null;
                        overlayobj.FileId = fileobj.Id;
                        overlayobj.File = fileobj;
                        _dbContext.Overlays.Add(overlayobj);


                    }
                    // One save per file writes its links and overlays together.
                    await _dbContext.SaveChangesAsync();
                }
                // attachment dupllicating
                foreach (var add in currentdocument.Attachments)
                {
                    // The attachment row points to the same FilePath, so both documents share the
                    // stored file; no copy of it is made.
                    var addobj = new Models.Attachment();
                    addobj.FilePath = add.FilePath;
                    addobj.Name = add.Name;
                    addobj.DocumentId = duplicatedDocument.Id;
                    addobj.FileType = add.FileType;
                    _dbContext.Attachments.Add(addobj);
                }

                // Create history for the new document
                var actualCreator = new DocumentHistory
                {
                    DocumentId = duplicatedDocument.Id,
                    Name = $"{user.FirstName} {user.LastName}",
                    status = DocumentHistoryStatus.TemplateUsed,
                    message = $"This document has been copied by <b>{WebUtility.HtmlEncode(user.FirstName)} {WebUtility.HtmlEncode(user.LastName)}</b> from the {WebUtility.HtmlEncode(dto.From)} named <b>`{WebUtility.HtmlEncode(currentdocument.Title)}`</b>.",
                    CreatedAt = DateTime.UtcNow
                };

                // Both history entries use TemplateUsed whatever dto.From is. User names, the
                // source title and From are HTML-encoded because the messages contain bold markup.
                _dbContext.DocumentHistories.Add(actualCreator);

                var usedAsDocument = new DocumentHistory
                {
                    DocumentId = currentdocument.Id,
                    Name = $"{user.FirstName} {user.LastName}",
                    status = DocumentHistoryStatus.TemplateUsed,
                    message = $"<b>{WebUtility.HtmlEncode(user.FirstName)} {WebUtility.HtmlEncode(user.LastName)}</b> has used this {WebUtility.HtmlEncode(dto.From)}: <b>{WebUtility.HtmlEncode(currentdocument.Title)}</b> as a document.",
                    CreatedAt = DateTime.UtcNow
                };

                _dbContext.DocumentHistories.Add(usedAsDocument);

                // This final save writes the attachments and both history entries.
                await _dbContext.SaveChangesAsync();

                // Only the commit makes all the copied rows permanent. The returned Data is the
                // new document's id.
                await transaction.CommitAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "document duplicated successfully.",
                    Data = duplicatedDocument.Id
                };
            }
            catch (Exception ex)
            {
                // A failure at any step removes every row this call created, including those
                // written by earlier saves.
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
