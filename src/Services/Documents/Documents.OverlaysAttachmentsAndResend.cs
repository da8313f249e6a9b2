/*
 * Handles overlay edits, file attachments, an attachment video, resending a document, and
 * e-mailing its assignees. Every method that returns ResponseType catches any exception and
 * returns status 500 with the exception message; NotifyAssignees rethrows, and GetPdfBytes has no
 * handler. For attachments and the video, the database stores a storage path, and the caller gets
 * a signed URL from _googleStorage instead. ResendDocument ties most of this together: it e-mails
 * pending assignees and updates the status, sender and history. It then renders each file's
 * overlays into a PDF through WriteTextOnPdf and uploads the result with
 * SaveFinalizedCaseToServer.
 */
using AutoMapper;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.SignalRChatHub;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Services.Documents;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.TokenClaims;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MailKit;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using Newtonsoft.Json;
using MimeKit.Tnef;
using Microsoft.Extensions.Options;
using e_signature_dotnet.src.Utils.ConifgOptions;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using e_signature_dotnet.src.Utils.GoogleStorage;
using System.IO;
using System.Security.Policy;
using DateTime = System.DateTime;
using File = e_signature_dotnet.Models.File;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        #region SaveFinalizedCaseToServer
        /// <summary>
        /// Wraps the PDF at tempFilePath as an IFormFile named after the temp file and uploads it
        /// to Google Cloud Storage under finalizedPath with a "Signed-" prefix. It returns the
        /// object key: for tempFilePath "/tmp/abc.pdf" and finalizedPath "files", the key is
        /// "files/Signed-abc.pdf". A failure is logged and reported as the string "false", which
        /// ResendDocument checks for.
        /// </summary>
        private async Task<string> SaveFinalizedCaseToServer(string tempFilePath, string finalizedPath)
        {
            try
            {
                // The stream is opened inside the try, so the using block closes it before the
                // finally block deletes the file.
                using (var fileStream = new FileStream(tempFilePath, FileMode.Open, FileAccess.ReadWrite))
                {
                    _logger.LogError($"** inside Save Finalized Case ToServer Function ------------------- ");
                    _logger.LogError($"Temp FILE PATH: ------------------- " + tempFilePath);
                    _logger.LogError($"Finalized Path: ------------------- " + finalizedPath);

                    // FormFile reads from the open stream, so the upload must finish before the
                    // using block ends.
                    var formFile = new FormFile(fileStream, 0, fileStream.Length, "Cover Template", Path.GetFileName(tempFilePath))
                    {
                        Headers = new HeaderDictionary(),
                        ContentType = "application/pdf"
                    };

                    string finalizedFileName = $"Signed-{formFile.FileName}";
                    string path = finalizedPath;
                    _logger.LogError($"Finalized File Name: ------------------- " + finalizedFileName);



                    await _googleStorage.UploadFile(path, formFile, finalizedFileName);

                    // The key is built from the same folder and name given to UploadFile, whose
                    // return value is not read. Only an exception leads to the "false" result.
                    string fileKey = $"{path}/{finalizedFileName}";

                    return fileKey;
                }




            }
            catch (Exception ex)
            {
                _logger.LogError("Error inside (SaveFinalizedCaseToServer, on page Documents.cs): ------------------- ");
                _logger.LogError(ex.Message);
                Console.WriteLine(ex.Message);

                // ResendDocument compares against this exact literal, so changing it means
                // changing that check too.
                return "false";
            }
            finally
            {
                // Runs on both the success and the failure path, so the temp PDF written by
                // WriteTextOnPdf does not stay on disk.
                if (System.IO.File.Exists(tempFilePath))
                {
                    System.IO.File.Delete(tempFilePath);
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets the checked state of one overlay and logs a CheckBox activity against documentId.
        /// An unknown overlay id gives 404, and 403 is returned when HasFileAccessAsync rejects the
        /// caller for the overlay's file. documentId is used as given and is not matched against
        /// the overlay.
        /// </summary>
        public async Task<ResponseType> UpsertOverlayIsChecked(int id, bool isChecked, string ipAddress, int documentId)
        {
            try
            {
                int userId = _jwtToken.ExtractUserId();
                // Assignee is included because the code below uses it to decide whether the
                // overlay records the caller as its user.
                var getOverlay = await _dbContext.Overlays.Include(x => x.Assignee).Where(x => x.Id == id).FirstOrDefaultAsync();

                if (getOverlay == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Overlay not found."
                    };
                }
                if (!await HasFileAccessAsync(getOverlay.FileId, userId))
                {
                    return new ResponseType { StatusCode = 403, Message = "Access denied." };
                }
                getOverlay.IsChecked = isChecked;
                getOverlay.IpAddress = ipAddress;

                // An overlay with an assignee keeps its user. Only an unassigned overlay takes the
                // caller's id, so the last person to edit it becomes its user.
                if (getOverlay.Assignee == null)
                {
                    getOverlay.userId = userId;
                }
                getOverlay.UpdatedAd = DateTime.UtcNow;
                _dbContext.Overlays.Update(getOverlay);

                Activity activity = new Activity
                {
                    PerformBy = userId,
                    Type = ActivityType.CheckBox,
                    IpAddress = ipAddress,
                    CheckBox = isChecked,
                    DocumentId = documentId
                };

                _dbContext.Activities.Add(activity);

                // One SaveChangesAsync call writes the overlay change and the new activity
                // together.
                await _dbContext.SaveChangesAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Overlay updated successfully.",
                    Data = getOverlay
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
        /// Follows the same flow as UpsertOverlayIsChecked but stores a date on the overlay and
        /// logs a Date activity, with the same 404 and 403 checks.
        /// </summary>
        public async Task<ResponseType> UpsertOverlayDateTime(int id, string date, string ipAddress, int documentId)
        {
            try
            {
                int userId = _jwtToken.ExtractUserId();
                var getOverlay = await _dbContext.Overlays.Include(x => x.Assignee).Where(x => x.Id == id).FirstOrDefaultAsync();
                if (getOverlay == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Overlay not found."
                    };
                }
                if (!await HasFileAccessAsync(getOverlay.FileId, userId))
                {
                    return new ResponseType { StatusCode = 403, Message = "Access denied." };
                }

                // Convert.ToDateTime parses using the current culture, so the same string can give
                // a different day under other culture settings. An unparsable string throws
                // FormatException and ends as a 500. .Date drops the time of day, keeping midnight
                // of the parsed day.
                getOverlay.OverlayDate = Convert.ToDateTime(date).Date;
                getOverlay.IpAddress= ipAddress;
                if (getOverlay.Assignee == null)
                {
                    getOverlay.userId = userId;
                }
                getOverlay.UpdatedAd = DateTime.UtcNow;
                _dbContext.Overlays.Update(getOverlay);

                // inserting a activity record

                Activity activity = new Activity
                {
                    PerformBy = userId,
                    Type= ActivityType.Date,
                    IpAddress= ipAddress,
                    Date=date,
                    DocumentId= documentId
                };

                // The activity keeps the date string exactly as received, not the parsed and
                // truncated value stored on the overlay.
                _dbContext.Activities.Add(activity);

                await _dbContext.SaveChangesAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Overlay updated successfully.",
                    Data = getOverlay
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
        /// Uploads one file, stores it as an Attachment row on dto.DocumentId and logs an
        /// AttachmentAdded history entry in the caller's name. It returns the row with FilePath
        /// swapped for a signed URL. An empty file gives 409, and a failed upload passes on the
        /// upload service's status and message.
        /// </summary>
        public async Task<ResponseType> CreateAttachment(CreateAttachmentDto dto)
        {
            try
            {
                var authUser = await _dbContext.Users.FindAsync(_jwtToken.ExtractUserId());
                if (dto.Attachment.Length == 0)
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "Invalid attachment."
                    };
                }

                string basePath = _configuration["FilePaths:Attachments"];
                // FileType keeps the extension with its leading dot, for example ".pdf" for
                // "contract.pdf". It is empty when the name has no extension.
                string fileExtension = Path.GetExtension(dto.Attachment.FileName);


                var fileUploadResponse = new FileUploadResponseType();

                // The upload goes through _uploadFileService rather than _googleStorage, and the
                // FilePath it returns is what gets stored.
                fileUploadResponse = await _uploadFileService.UploadFile(basePath, dto.Attachment, dto.Attachment.ContentType);

                if (fileUploadResponse.StatusCode != 200)
                {
                    return new ResponseType
                    {
                        StatusCode = fileUploadResponse.StatusCode,
                        Message = fileUploadResponse.Message
                    };
                }

                // Add attachment
                var attachment = new src.Models.Attachment
                {
                    FilePath = fileUploadResponse.FilePath,
                    Name = dto.Name,
                    DocumentId = dto.DocumentId,
                    FileType = fileExtension
                };
                _dbContext.Attachments.Add(attachment);
                // The attachment and the history entry are written in two separate saves,
                // attachment first.
                await _dbContext.SaveChangesAsync();

                // Name holds the plain name, while message is HTML with bold markup, so only the
                // copies placed in message are HTML-encoded.
                var documentHistory = new src.Models.DocumentHistory
                {
                    DocumentId = dto.DocumentId,
                    Name = $"{authUser.FirstName} {authUser.LastName}",
                    status = src.Configurations.Enums.DocumentHistoryStatus.AttachmentAdded,
                    message = $"<b>{System.Net.WebUtility.HtmlEncode(authUser.FirstName)} {System.Net.WebUtility.HtmlEncode(authUser.LastName)}</b> has added an attachment.",
                    CreatedAt= DateTime.UtcNow
                };

                _dbContext.DocumentHistories.Add(documentHistory);
                await _dbContext.SaveChangesAsync();

                // Generate signed URL
                attachment.FilePath = await _googleStorage.GenerateSignedUrl(attachment.FilePath, 30, false);

                // FilePath was replaced after the last save, so the database keeps the storage
                // path while the caller receives the signed URL. A later SaveChanges on this
                // tracked entity would write the URL back.
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Attachment added successfully.",
                    Data = attachment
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
        /// Deletes only the Attachment row found by primary key and returns 404 for an unknown id.
        /// No storage call is made and no history entry is written.
        /// </summary>
        public async Task<ResponseType> DeleteAttachment(int id)
        {
            try
            {
                var attachment = await _dbContext.Attachments.FindAsync(id);
                if (attachment == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Attachment not found."
                    };
                }

                // Remove attachment
                _dbContext.Attachments.Remove(attachment);
                await _dbContext.SaveChangesAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Attachment deleted successfully."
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
        /// Lists a document's attachments by document id, with each FilePath replaced by a signed
        /// URL. A document with no attachments gives 404 rather than an empty list.
        /// </summary>
        public async Task<ResponseType> GetAttachments(int id)
        {
            try
            {
                var attachments = await _dbContext.Attachments.Where(x => x.DocumentId == id).ToListAsync();
                if (attachments.Count == 0)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Data not found."
                    };
                }

                foreach (var a in attachments)
                {
                    // URLs are generated one at a time. The entities are tracked by _dbContext, so
                    // saving it afterwards would replace the stored paths with these URLs.
                    a.FilePath = await _googleStorage.GenerateSignedUrl(a.FilePath, 30, false);
                }

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Data found successfull.",
                    Data = attachments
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
        /// Copies every page of the PDF at filePath into a new PDF held in memory and returns its
        /// bytes; errors propagate to the caller. PdfReader numbers pages from 1, so the loop runs
        /// from 1 to NumberOfPages inclusive.
        /// </summary>
        public byte[] GetPdfBytes(string filePath)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                iTextSharp.text.Document document = new iTextSharp.text.Document();
                PdfCopy copy = new PdfCopy(document, memoryStream);
                document.Open();
                PdfReader reader = new PdfReader(filePath);
                for (int i = 1; i <= reader.NumberOfPages; i++)
                {
                    copy.AddPage(copy.GetImportedPage(reader, i));
                }
                // Closing the document finishes the PDF output, so ToArray must come after it.
                // MemoryStream.ToArray still works after the writer has closed the stream.
                document.Close();
                return memoryStream.ToArray();
            }
        }


        #region NotifyAssignees function
        /// <summary>
        /// Marks each listed assignee as Notified and e-mails it a NotifyRecipientTemplate body
        /// listing every assignee of documentId. It uses its own DatabaseContext from a new DI
        /// scope instead of _dbContext. With three assignees on the document and two in the list,
        /// it saves twice and sends two e-mails, each naming the same three recipients.
        /// </summary>
        public async Task NotifyAssignees(List<e_signature_dotnet.Models.Assignee> assingeesToBeNotifed, string documentName, string authUserName, string organizationName, string currentWorkspaceName, int documentId, string orgLogo)
        {
            try
            {
                using (var scope = _serviceProvider.CreateScope())
                {
                    using (var ctx = scope.ServiceProvider.GetRequiredService<DatabaseContext>())
                    {
                        // Loaded once, before the loop, with the context's query filters applied.
                        // This list supplies the recipients shown in every e-mail.
                        var myAllAssignees = await ctx.Assignees.Where(query => query.DocumentId == documentId).ToListAsync();
                        foreach (var assignee in assingeesToBeNotifed)
                        {
                            // Reloaded by id with query filters ignored, so an assignee that a
                            // filter would hide is still found and updated.
                            var getAssignee = await ctx.Assignees.IgnoreQueryFilters().Where(x => x.Id == assignee.Id).FirstOrDefaultAsync();
                            if (getAssignee != null)
                            {
                                getAssignee.Status = src.Configurations.Enums.AssigneeStatus.Notified;
                                ctx.Assignees.Update(getAssignee);
                                // Saved per assignee, so assignees handled before an exception
                                // keep their Notified status.
                                await ctx.SaveChangesAsync();
                            }

                            // The list is rebuilt on each iteration from the same myAllAssignees,
                            // so its content is identical for every e-mail.
                            List<NewRecipientDto> allRecipients = new List<NewRecipientDto>();
                            foreach (var item in myAllAssignees)
                            {
                                var recipient = new NewRecipientDto
                                {
                                    Name = item.FirstName + " " + item.LastName,
                                    Email = item.Email
                                };

                                allRecipients.Add(recipient);
                            }
                            var emailBody = NotifyRecipientTemplate.GetTemplate(organizationName, documentName, allRecipients, authUserName, currentWorkspaceName, orgLogo);

                            // The address comes from the reloaded entity, not from the assignee
                            // object passed in.
                            await _mailSender.SendEmail(getAssignee.Email, "New Document Initiated", emailBody);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion


        #region ResendDocument

        /// <summary>
        /// Re-sends a document of Type Document to its pending assignees; any other Type gives 409.
        /// After sending, it reopens an expired document, makes the caller the sender and adds a
        /// Sent history entry. It then regenerates the signed PDF of every file that has overlays.
        /// </summary>
        public async Task<ResponseType> ResendDocument(int docId)
        {
            try
            {
                int userId = _jwtToken.ExtractUserId();
                //Get the user
                var user = await _dbContext.Users.FindAsync(userId);
                // Get the document

                var document = await _dbContext.Documents.Include(d => d.Workspace).ThenInclude(w => w.Organization)
                                         .Include(d=>d.Files)
                                                 .ThenInclude(f=>f.Overlays)
                                                     .ThenInclude(o=>o.Signature)
                                                 .Where(d => d.Id == docId)
                                                 .FirstOrDefaultAsync();

                var authUserName = $"{user.FirstName} {user.LastName}";
                // A missing workspace, organization or logo falls back to an empty string instead
                // of failing.
                var organizationName = document?.Workspace?.Organization?.Name ?? "";
                #region Updating the logo which could be in private bucket.

                var orgLogo = document?.Workspace?.Organization?.Logo ?? "";
                var workSpaceEmail = document?.Workspace?.Email ?? "";
                if (!String.IsNullOrEmpty(orgLogo))
                {
                    // The logo object is copied through CopyToPublicBucketAsync under its existing
                    // name, and the e-mails use the path that call returns.
                    var bucketServices = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgLogo, orgLogo);
                    orgLogo = bucketServices.FilePath;
                }
                #endregion

                // The workspace name in the e-mail is the caller's currently selected workspace,
                // which may differ from the document's own workspace.
                var anotherWorkspace = await  _dbContext.UserWorkspaces.Include(query => query.Workspace).Where(w => w.UserId == userId && w.IsSelected == true).FirstOrDefaultAsync();
                var currentWorkspaceName = anotherWorkspace?.Workspace?.Title ?? "";

                if (document.Type == DocumentType.Document)
                {
                    #region Resending email for document
                    // Both recipient choices call SendPendingDocuments with the same arguments.
                    // Any other whome value sends no e-mail, but the rest of the method still
                    // runs.
                    switch (document.whome)
                    {
                        case ToWhome.MeAndOthers:
                              await SendPendingDocuments(document.Workspace.OrganizationId, organizationName, document, document.SendingOption, authUserName, currentWorkspaceName, orgLogo, workSpaceEmail);
                            break;
                        case ToWhome.OthersOnly:
                            await SendPendingDocuments(document.Workspace.OrganizationId, organizationName, document, document.SendingOption, authUserName, currentWorkspaceName, orgLogo, workSpaceEmail);
                            break;

                    }
                    #endregion


                    // Only an expired document is reopened: its status returns to Sent and
                    // CreatedAt is reset to now. Every SignalR client is told the new status
                    // before it is saved.
                    if (document.Status == DocumentStatus.Expired)
                    {
                        document.Status = DocumentStatus.Sent;
                        document.CreatedAt = DateTime.UtcNow;
                        document.UpdatedAd = DateTime.UtcNow;
                        await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload { DocId = document.Id, Status = document.Status, StringStatus = document.Status.ToString() });
                    }

                    // The caller becomes the sender on every resend, expired or not.
                    document.SenderId= userId;

                    _dbContext.Documents.Update(document);
                    await _dbContext.SaveChangesAsync();

                    var documentHistory = new DocumentHistory
                    {
                        DocumentId = document.Id,
                        Name = $"{user.FirstName} {user.LastName}",
                        status = src.Configurations.Enums.DocumentHistoryStatus.Sent,
                        message = $"<b>{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has resent <b>{System.Net.WebUtility.HtmlEncode(document.Title)}</b> document via email",
                        CreatedAt = DateTime.UtcNow
                    };

                    _dbContext.DocumentHistories.Add(documentHistory);
                    await _dbContext.SaveChangesAsync();


                    //Save the signed document to the server
                    foreach (var _file in document.Files)
                    {
                        // Files without overlays keep their SignedFileContent. For the rest,
                        // WriteTextOnPdf renders the overlays into a temp PDF, which
                        // SaveFinalizedCaseToServer uploads and then deletes.
                        if (_file.Overlays.Count > 0)
                        {

                            var tempFilePath = await WriteTextOnPdf(_file.Overlays);

                            var finalizedPath = _configuration["FilePaths:Files"];

                            _logger.LogError("Resend Document::::: Processing File with ID -> " + _file.Id.ToString());

                            var finalizedFileName = await SaveFinalizedCaseToServer(tempFilePath, finalizedPath);
                            // On the "false" marker the previous SignedFileContent is kept, and
                            // the loop moves on to the next file.
                            if (finalizedFileName != "false")
                            {
                                _file.SignedFileContent = finalizedFileName;
                            }
                        }
                    }

                    // UpdateRange marks every file as modified, including those left unchanged
                    // above.
                    _dbContext.Files.UpdateRange(document.Files);
                    await _dbContext.SaveChangesAsync();

                    // The response carries the tracked document with its workspace, organization,
                    // files, overlays and signatures as loaded.
                    return new ResponseType()
                    {
                        StatusCode = 200,
                        Message = "Document resent successfully",
                        Data = document
                    };
                }
                else
                {
                    return new ResponseType()
                    {
                        StatusCode = 409,
                        Message = "Cannot update template type documents",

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

        #endregion





        /// <summary>
        /// Uploads a video for a document under the attachments folder with a timestamped name,
        /// stores its path on the document and returns a signed URL for it. An unknown document
        /// gives 404, and a failed upload passes on its status and message.
        /// </summary>
        public async Task<ResponseType> AddAttachmentVideo(int documentId, AddAttachmentVideoDto addAttachmentVideoDto)
        {
            try
            {
                var document = await _dbContext.Documents.FindAsync(documentId);
                if (document == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such document found with the provided id."
                    };
                }


                string basePath = _configuration["FilePaths:Attachments"];

                // Computed once and used both for the upload and, for WebM videos, for the
                // document's expiry date.
                DateTime expirationDate = DateTime.UtcNow.AddDays(30);
                // The UTC time is inserted before the extension, so "intro.webm" becomes "intro_"
                // plus fourteen digits plus ".webm". Two uploads of the same name within the same
                // second get the same key.
                string fileName = $"{Path.GetFileNameWithoutExtension(addAttachmentVideoDto.AttachmentVideo.FileName)}_{DateTime.UtcNow:yyyyMMddHHmmss}{Path.GetExtension(addAttachmentVideoDto.AttachmentVideo.FileName)}";

                // For file upload
                FileUploadResponseType uploadFileResponse = await _googleStorage.UploadFile(basePath, addAttachmentVideoDto.AttachmentVideo,fileName,addAttachmentVideoDto.Type,expirationDate);

                if (uploadFileResponse.StatusCode != 200)
                {
                    return new ResponseType
                    {
                        StatusCode = uploadFileResponse.StatusCode,
                        Message = uploadFileResponse.Message
                    };
                }

                // The stored value is the storage key, built from the same folder and name that
                // were sent to UploadFile.
                document.AttachmentVideo = basePath+"/"+fileName;

                document.AttachmentVideoExpirationDate = null;
                // Only a content type of video/webm, in any letter case, keeps the 30-day expiry;
                // any other type leaves the expiry null.
                if (addAttachmentVideoDto.AttachmentVideo != null && addAttachmentVideoDto.AttachmentVideo.ContentType.ToLower() == "video/webm")
                {
                    document.AttachmentVideoExpirationDate = expirationDate;
                }

                await _dbContext.SaveChangesAsync();

                // The signed URL is only returned to the caller; the document keeps the storage
                // key.
                string attachmentVideo = await _googleStorage.GenerateSignedUrl(document.AttachmentVideo, 30, false);

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Attachment video added successfully.",
                    Data = attachmentVideo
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
        /// Clears the document's video path to an empty string and returns 404 for an unknown id.
        /// The stored video object and AttachmentVideoExpirationDate are left unchanged.
        /// </summary>
        public async Task<ResponseType> RemoveAttachmentVideo(int documentId)
        {
            try
            {
                var document = await _dbContext.Documents.FindAsync(documentId);
                if (document == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such document found with the provided id."
                    };
                }

                document.AttachmentVideo = string.Empty;

                await _dbContext.SaveChangesAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Attachment video removed successfully."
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
