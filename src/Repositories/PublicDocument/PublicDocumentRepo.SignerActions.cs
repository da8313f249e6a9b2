using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO.PublicDocumentDto;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.PublicDocumentDto;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using e_signature_dotnet.src.Utils.CustomTokens;
using e_signature_dotnet.Utils;
using Hangfire;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.Repositories.PublicDocument
{
    /// <summary>
    /// The signer's side: a signer is the recipient of the document with the e-mail the signing link
    /// carries.
    /// </summary>
    public partial class PublicDocumentRepo : IPublicDocumentRepo
    {
        private Task<Assignee?> FindAssigneeAsync(int documentId, string? email)
        {
            return _dbContext.Assignees.FirstOrDefaultAsync(a => a.DocumentId == documentId && a.Email == email);
        }

        private static ResponseType NoAssignee()
        {
            return new ResponseType { StatusCode = 404, Message = "No assignee found with the provided email, please contact your admin for more details." };
        }

        public async Task<ResponseType> GetPublicDocumentSignatures(PublicDocumentAssigneeSignatureDto dto)
        {
            if (await FindAssigneeAsync(dto.DocumentId ?? 0, dto.Email) == null) return NoAssignee();

            var signatures = await _dbContext.Signatures
                .Where(s => !s.IsDeleted && _dbContext.Assignees.Any(a => a.Id == s.AssigneeId && a.Email == dto.Email))
                .OrderByDescending(s => s.Id)
                .ToListAsync();

            var data = new List<PublicSignatureDto>();
            foreach (var signature in signatures)
            {
                data.Add(new PublicSignatureDto { Id = signature.Id, Image = await _googleStorage.GenerateSignedUrl(signature.Image) });
            }
            return new ResponseType { StatusCode = 200, Message = "Signatures fetched successfully.", Data = data };
        }

        public async Task<ResponseType> UploadPublicSignatures(UploadPublicSignatureDto dto)
        {
            var assignee = await FindAssigneeAsync(dto.DocumentId, dto.Email);
            if (assignee == null) return NoAssignee();

            var upload = await _googleStorage.UploadBase64FileAsync(_configuration["FilePaths:Signatures"], dto.Signature, $"{Guid.NewGuid():N}.png");
            if (upload.StatusCode != 200)
            {
                return new ResponseType { StatusCode = upload.StatusCode, Message = upload.Message };
            }

            var signature = new Signature { Image = upload.FilePath, AssigneeId = assignee.Id, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
            _dbContext.Signatures.Add(signature);
            await _dbContext.SaveChangesAsync();

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Signature uploaded successfully.",
                Data = new PublicSignatureDto { Id = signature.Id, Image = await _googleStorage.GenerateSignedUrl(signature.Image) }
            };
        }

        public async Task<ResponseType> RemovePublicSignatures(RemovePublicSignatureDto dto)
        {
            if (await FindAssigneeAsync(dto.DocumentId, dto.Email) == null) return NoAssignee();

            var signatures = await _dbContext.Signatures
                .Where(s => dto.SignatureIds.Contains(s.Id) && !s.IsDeleted && _dbContext.Assignees.Any(a => a.Id == s.AssigneeId && a.Email == dto.Email))
                .ToListAsync();
            if (signatures.Count == 0)
            {
                return new ResponseType { StatusCode = 404, Message = "No such signature found with the provided id." };
            }

            signatures.ForEach(s => s.IsDeleted = true);
            await _dbContext.SaveChangesAsync();
            return new ResponseType { StatusCode = 200, Message = "Signatures removed successfully." };
        }

        public async Task<ResponseType> RequestRenewalAsync(RequestRenewalDto dto)
        {
            var document = await _dbContext.Documents.FirstOrDefaultAsync(d => d.Id == dto.DocumentId);
            var assignee = await _dbContext.Assignees.FirstOrDefaultAsync(a => a.Id == dto.AssigneeId && a.DocumentId == dto.DocumentId);
            if (document == null || assignee == null) return NoAssignee();

            if (document.Status != DocumentStatus.Expired)
            {
                return new ResponseType { StatusCode = 409, Message = "Only an expired document can be renewed." };
            }

            _dbContext.RenewalRequests.Add(new RenewalRequest
            {
                UserId = dto.UserId,
                DocumentId = document.Id,
                AssigneeId = assignee.Id,
                Reason = dto.Reason,
                Message = $"{assignee.FirstName} {assignee.LastName} has requested a renewal of {document.Title}.",
                CreatedAt = DateTime.UtcNow
            });
            await _dbContext.SaveChangesAsync();

            await _notificationHelper.CreateDocumentNotificationAsync(document.Id, document.WorkspaceId, NotificationType.DocumentRenewalRequest, document.Title);

            return new ResponseType { StatusCode = 200, Message = "Renewal request sent successfully." };
        }

        /// <summary>
        /// The signer declines the document or asks the sender for a revision.
        /// </summary>
        public async Task<ResponseType> UpdateDocumentStatus(int documentId, DocumentStatusUpdateDto updateDto, string ipAddress)
        {
            var document = await _dbContext.Documents
                .Include(d => d.User)
                .Include(d => d.Workspace).ThenInclude(w => w.Organization)
                .FirstOrDefaultAsync(d => d.Id == documentId);
            var assignee = await FindAssigneeAsync(documentId, updateDto.Email);
            if (document == null || assignee == null) return NoAssignee();

            if (document.Status != DocumentStatus.Sent && document.Status != DocumentStatus.Viewed)
            {
                return new ResponseType { StatusCode = 409, Message = "Sorry! You cannot modify or perform action on this document." };
            }

            var declined = updateDto.Status == DocumentUpdateStatus.Declined;
            var assigneeName = $"{assignee.FirstName} {assignee.LastName}";
            document.Status = declined ? DocumentStatus.Declined : DocumentStatus.RevisionRequest;
            if (declined)
            {
                document.DeclinedDateTime = DateTime.UtcNow;
                assignee.Status = AssigneeStatus.Declined;
            }
            else
            {
                document.RevisionDateTime = DateTime.UtcNow;
            }
            if (int.TryParse(updateDto.RequestTypeId, out var requestTypeId) && await _dbContext.RequestTypes.AnyAsync(r => r.Id == requestTypeId))
            {
                document.RequestTypeId = requestTypeId;
            }

            _dbContext.DocumentHistories.Add(new DocumentHistory
            {
                DocumentId = document.Id,
                Name = assigneeName,
                status = declined ? DocumentHistoryStatus.Declined : DocumentHistoryStatus.Revision,
                message = declined
                    ? $"<b>{assigneeName}</b> has declined <b>{document.Title}</b>."
                    : $"<b>{assigneeName}</b> has requested a revision of <b>{document.Title}</b>.",
                reason = updateDto.Message,
                CreatedAt = DateTime.UtcNow
            });
            _dbContext.Activities.Add(new Activity
            {
                DocumentId = document.Id,
                Type = declined ? ActivityType.Declined : ActivityType.RevisionRequest,
                IpAddress = ipAddress,
                CreatedAt = DateTime.UtcNow
            });
            await _dbContext.SaveChangesAsync();

            await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload { DocId = document.Id, Status = document.Status, StringStatus = document.Status.ToString() });
            await _notificationHelper.CreateDocumentNotificationAsync(document.Id, document.WorkspaceId, declined ? NotificationType.DocumentDeclined : NotificationType.DocumentSentForRevision, document.Title);

            if (!declined && !string.IsNullOrEmpty(document.User?.Email))
            {
                var docUrl = $"{_configuration["FrontEndURL:URL"]}/documents/view?documentId={document.Id}";
                var body = RevisionRequestTemplate.GetTemplate(assigneeName, document.Workspace?.Organization?.Name ?? "", document.Title, docUrl, "");
                await _mailSender.SendEmail(document.User.Email, $"Revision Request: {document.Title}", body);
            }

            return new ResponseType
            {
                StatusCode = 200,
                Message = declined ? "Document declined successfully." : "Revision requested successfully."
            };
        }

        public async Task<ResponseType> GetDocumentAttachments(int documentId)
        {
            return await _documents.GetAttachments(documentId);
        }

        public async Task<ResponseType> AddDocumentAttachment(int documentId, AddDocumentAttachmentDto attachmentDto)
        {
            var assignee = await FindAssigneeAsync(documentId, attachmentDto.Email);
            if (assignee == null) return NoAssignee();

            var settings = await _dbContext.DocumentSettings.FirstOrDefaultAsync(s => s.DocumentId == documentId);
            if (settings == null || !settings.AddAttachment)
            {
                return new ResponseType { StatusCode = 409, Message = "Adding attachments is not allowed for this document." };
            }

            var upload = await _uploadFileService.UploadFile(_configuration["FilePaths:Attachments"], attachmentDto.Attachment, attachmentDto.Attachment.ContentType);
            if (upload.StatusCode != 200)
            {
                return new ResponseType { StatusCode = upload.StatusCode, Message = upload.Message };
            }

            var attachment = new Attachment
            {
                FilePath = upload.FilePath,
                Name = attachmentDto.Name ?? Path.GetFileNameWithoutExtension(attachmentDto.Attachment.FileName),
                DocumentId = documentId,
                FileType = Path.GetExtension(attachmentDto.Attachment.FileName)
            };
            _dbContext.Attachments.Add(attachment);
            _dbContext.DocumentHistories.Add(new DocumentHistory
            {
                DocumentId = documentId,
                Name = $"{assignee.FirstName} {assignee.LastName}",
                status = DocumentHistoryStatus.AttachmentAdded,
                message = $"<b>{System.Net.WebUtility.HtmlEncode(assignee.FirstName)} {System.Net.WebUtility.HtmlEncode(assignee.LastName)}</b> has added an attachment.",
                CreatedAt = DateTime.UtcNow
            });
            await _dbContext.SaveChangesAsync();

            attachment.FilePath = await _googleStorage.GenerateSignedUrl(attachment.FilePath);
            return new ResponseType { StatusCode = 200, Message = "Attachment added successfully.", Data = attachment };
        }

        public async Task<ResponseType> DocumentPassword(int documentId, DocumentPasswordDto passwordDto)
        {
            var assignee = await _dbContext.Assignees
                .FirstOrDefaultAsync(a => a.Id == passwordDto.AssigneeId && a.DocumentId == documentId && a.Email == passwordDto.Email);
            if (assignee == null) return NoAssignee();

            if (assignee.FilePassword != passwordDto.Password)
            {
                return new ResponseType { StatusCode = 401, Message = "The password is not correct." };
            }
            return new ResponseType { StatusCode = 200, Message = "Password verified successfully." };
        }

        /// <summary>
        /// Mails a view link of the document to other people, when the sender allowed sharing.
        /// The link names the sharing signer, whose e-mail opens the shared view.
        /// </summary>
        public async Task<ResponseType> DocumentShare(int documentId, DocumentShareDto shareDto)
        {
            var assignee = await FindAssigneeAsync(documentId, shareDto.Email);
            if (assignee == null) return NoAssignee();

            var document = await _dbContext.Documents
                .Include(d => d.DocumentSetting)
                .Include(d => d.Workspace).ThenInclude(w => w.Organization)
                .FirstAsync(d => d.Id == documentId);
            if (document.DocumentSetting == null || !document.DocumentSetting.DocumentShare)
            {
                return new ResponseType { StatusCode = 409, Message = "Sharing is not allowed for this document." };
            }

            var link = $"{_configuration["FrontEndURL:SignUrl"]}?documentId={document.Id}&email={Uri.EscapeDataString(assignee.Email)}&dToken={new TokenService().GenerateCustomToken()}&isShared=true";
            var body = SharedTemplate.GetTemplate(document.Workspace?.Organization?.Name ?? "", document.Title, link, "");
            foreach (var email in shareDto.ShareWith)
            {
                await _mailSender.SendEmail(email, $"{assignee.FirstName} {assignee.LastName} shared a document with you", body);
            }

            document.IsShared = true;
            _dbContext.DocumentHistories.Add(new DocumentHistory
            {
                DocumentId = document.Id,
                Name = $"{assignee.FirstName} {assignee.LastName}",
                status = DocumentHistoryStatus.Shared,
                message = $"<b>{System.Net.WebUtility.HtmlEncode(assignee.FirstName)} {System.Net.WebUtility.HtmlEncode(assignee.LastName)}</b> has shared <b>{System.Net.WebUtility.HtmlEncode(document.Title)}</b> with {System.Net.WebUtility.HtmlEncode(string.Join(", ", shareDto.ShareWith))}.",
                CreatedAt = DateTime.UtcNow
            });
            await _dbContext.SaveChangesAsync();

            return new ResponseType { StatusCode = 200, Message = "Document shared successfully." };
        }

        /// <summary>
        /// The view a share link opens: the document as it stands, read only.
        /// </summary>
        public async Task<ResponseType> GetPublicSharedDocument(PublicDocumentGetDto documentGetDto)
        {
            var document = await _dbContext.Documents.AsNoTracking().FirstOrDefaultAsync(d => d.Id == documentGetDto.DocumentId && d.IsShared);
            if (document == null)
            {
                return new ResponseType { StatusCode = 404, Message = "No such shared document found with the provided id." };
            }
            return await ReadOnlyView(document, documentGetDto.Email);
        }

        /// <summary>
        /// A recipient's read-only view, whatever the document's state (e.g. after it is completed).
        /// </summary>
        public async Task<ResponseType> GetSharedDocument(PublicDocumentGetDto documentGetDto)
        {
            var document = await _dbContext.Documents.AsNoTracking().FirstOrDefaultAsync(d => d.Id == documentGetDto.DocumentId);
            if (document == null)
            {
                return new ResponseType { StatusCode = 404, Message = "No such document found with the provided id." };
            }
            return await ReadOnlyView(document, documentGetDto.Email);
        }

        private async Task<ResponseType> ReadOnlyView(Document document, string? email)
        {
            if (await FindAssigneeAsync(document.Id, email) == null) return NoAssignee();

            var view = new PublicViewDto
            {
                Id = document.Id,
                Title = document.Title,
                Status = document.Status,
                Type = document.Type,
                CreatedAt = document.CreatedAt,
                SenderId = document.SenderId,
                WorkspaceId = document.WorkspaceId,
                Files = new List<PublicViewFilesDto>()
            };
            var files = await _dbContext.Files.AsNoTracking().Where(f => f.DocumentId == document.Id).OrderBy(f => f.Index).ToListAsync();
            foreach (var file in files)
            {
                view.Files.Add(new PublicViewFilesDto
                {
                    Id = file.Id,
                    Title = file.Title,
                    Index = file.Index,
                    Size = file.Size,
                    FileContent = await _googleStorage.GenerateSignedUrl(string.IsNullOrEmpty(file.SignedFileContent) || file.SignedFileContent == "false" ? file.FileContent : file.SignedFileContent)
                });
            }
            return new ResponseType { StatusCode = 200, Message = "Document fetched successfully.", Data = view };
        }

        public async Task<ResponseType> DownloadInitiatedDocument(int documentId, string assigneeEmail)
        {
            var assignee = await FindAssigneeAsync(documentId, assigneeEmail);
            if (assignee == null) return NoAssignee();

            var document = await _dbContext.Documents.Include(d => d.DocumentSetting).FirstAsync(d => d.Id == documentId);
            if (document.DocumentSetting == null || !document.DocumentSetting.DownloadIntiatedDocument)
            {
                return new ResponseType { StatusCode = 409, Message = "Downloading the in-progress copy is not allowed for this document." };
            }
            return await DownloadCopy(document, assignee, "the In-Progress copy");
        }

        /// <summary>
        /// The completed document, or before completion the copy as it stands when the sender
        /// allowed unsigned downloads.
        /// </summary>
        public async Task<ResponseType> DocumentDownload(int documentId, string assigneeEmail)
        {
            var assignee = await FindAssigneeAsync(documentId, assigneeEmail);
            if (assignee == null) return NoAssignee();

            var document = await _dbContext.Documents.Include(d => d.DocumentSetting).FirstAsync(d => d.Id == documentId);
            if (document.Status != DocumentStatus.Completed && (document.DocumentSetting == null || !document.DocumentSetting.DownloadUnsignedDocument))
            {
                return new ResponseType { StatusCode = 409, Message = "This document cannot be downloaded before it is completed." };
            }
            return await DownloadCopy(document, assignee, "the document");
        }

        private async Task<ResponseType> DownloadCopy(Document document, Assignee assignee, string what)
        {
            var (path, _) = await _documents.CreateAndGetInitiatedDocument(document);
            if (string.IsNullOrEmpty(path) || path == "false")
            {
                return new ResponseType { StatusCode = 500, Message = "Error while generating the pdf, Please Try again." };
            }

            _dbContext.DocumentHistories.Add(new DocumentHistory
            {
                DocumentId = document.Id,
                Name = $"{assignee.FirstName} {assignee.LastName}",
                status = DocumentHistoryStatus.Downloaded,
                message = $"<b>{System.Net.WebUtility.HtmlEncode(assignee.FirstName)} {System.Net.WebUtility.HtmlEncode(assignee.LastName)}</b> has downloaded {what}.",
                CreatedAt = DateTime.UtcNow
            });
            await _dbContext.SaveChangesAsync();

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Document files retrieved successfully.",
                Data = new string[] { await _googleStorage.GenerateSignedUrl(path, 30) }
            };
        }

        /// <summary>
        /// Hands the signer's part to another person: the recipient and its fields take the new
        /// e-mail and name, and the new person gets the signing mail.
        /// </summary>
        public async Task<ResponseType> DocumentDelegate(int documentId, DelegationDocumentDto delegationDocument)
        {
            var assignee = await FindAssigneeAsync(documentId, delegationDocument.Email);
            if (assignee == null) return NoAssignee();

            var document = await _dbContext.Documents
                .Include(d => d.DocumentSetting)
                .Include(d => d.User)
                .Include(d => d.Workspace).ThenInclude(w => w.Organization)
                .FirstAsync(d => d.Id == documentId);
            if (document.DocumentSetting == null || !document.DocumentSetting.SignatureDelegation)
            {
                return new ResponseType { StatusCode = 409, Message = "Delegation is not allowed for this document." };
            }
            if (assignee.Status == AssigneeStatus.Signed || await FindAssigneeAsync(documentId, delegationDocument.DelegateEmail) != null)
            {
                return new ResponseType { StatusCode = 409, Message = "This document cannot be delegated to the given person." };
            }

            var fromName = $"{assignee.FirstName} {assignee.LastName}";
            var overlays = await _dbContext.Overlays.Where(o => o.AssigneeId == assignee.Id).ToListAsync();
            overlays.ForEach(o => o.Email = delegationDocument.DelegateEmail);
            assignee.Email = delegationDocument.DelegateEmail;
            assignee.FirstName = delegationDocument.FirstName;
            assignee.LastName = delegationDocument.LastName;
            assignee.Status = AssigneeStatus.Sent;
            _dbContext.DocumentHistories.Add(new DocumentHistory
            {
                DocumentId = documentId,
                Name = fromName,
                status = DocumentHistoryStatus.Delegated,
                message = $"<b>{System.Net.WebUtility.HtmlEncode(fromName)}</b> has delegated <b>{System.Net.WebUtility.HtmlEncode(document.Title)}</b> to <b>{System.Net.WebUtility.HtmlEncode(delegationDocument.FirstName)} {System.Net.WebUtility.HtmlEncode(delegationDocument.LastName)}</b>.",
                reason = delegationDocument.Reason,
                CreatedAt = DateTime.UtcNow
            });
            await _dbContext.SaveChangesAsync();

            var link = $"{_configuration["FrontEndURL:SignUrl"]}?documentId={documentId}&email={Uri.EscapeDataString(assignee.Email)}&dToken={new TokenService().GenerateCustomToken()}";
            var body = SignRequestTemplate.GetTemplate(document.Title, document.Workspace?.Organization?.Name ?? "", link, document.EmailMessage ?? "", "", $"{document.User?.FirstName} {document.User?.LastName}", document.Workspace?.Title ?? "", document.Workspace?.Email ?? "");
            body = body.Replace("{{isPassword}}", string.IsNullOrEmpty(assignee.FilePassword) ? "" : $"Your password for this document is \"{assignee.FilePassword}\"");
            await _mailSender.SendEmail(assignee.Email, $"Document Ready for Signature: “{document.Title}”", body);

            return new ResponseType { StatusCode = 200, Message = "Document delegated successfully." };
        }

        private async Task<ResponseType> UpdateAssigneeOverlay(int documentId, int overlayId, string ipAddress, Action<Overlay> update, Activity activity)
        {
            var overlay = await _dbContext.Overlays.FirstOrDefaultAsync(o => o.Id == overlayId && o.Assignee.DocumentId == documentId);
            if (overlay == null)
            {
                return new ResponseType { StatusCode = 404, Message = "No such overlay found with the provided id." };
            }

            update(overlay);
            overlay.IpAddress = ipAddress;
            overlay.UpdatedAd = DateTime.UtcNow;
            activity.IpAddress = ipAddress;
            activity.DocumentId = documentId;
            activity.CreatedAt = DateTime.UtcNow;
            _dbContext.Activities.Add(activity);
            await _dbContext.SaveChangesAsync();

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Overlay updated successfully.",
                Data = new { overlay.Id, overlay.OverlayType, overlay.OverlayText, overlay.OverlayDate, overlay.IsChecked }
            };
        }

        public Task<ResponseType> DocumentUpdateDate(int documentId, DocumentDateUpdateDto dateUpdateDto, string ipAddress)
        {
            return UpdateAssigneeOverlay(documentId, dateUpdateDto.OverlayId, ipAddress,
                o => o.OverlayDate = dateUpdateDto.Date,
                new Activity { Type = ActivityType.Date, Date = dateUpdateDto.Date?.ToString("yyyy-MM-dd") });
        }

        public Task<ResponseType> DocumentUpdateText(int documentId, DocumentTextUpdateDto textUpdateDto, string ipAddress)
        {
            return UpdateAssigneeOverlay(documentId, textUpdateDto.OverlayId, ipAddress,
                o => o.OverlayText = textUpdateDto.Text,
                new Activity { Type = ActivityType.InputText, TextInput = textUpdateDto.Text });
        }

        public Task<ResponseType> DocumentUpdateApprove(int documentId, DocumentCheckboxUpdateDto checkboxUpdateDto, string ipAddress)
        {
            return UpdateAssigneeOverlay(documentId, checkboxUpdateDto.OverlayId, ipAddress,
                o => o.IsChecked = checkboxUpdateDto.IsChecked,
                new Activity { Type = ActivityType.CheckBox, CheckBox = checkboxUpdateDto.IsChecked });
        }

        /// <summary>
        /// A comment is a field of type IsComment at its place on the page, between the sender
        /// (userId) and one recipient (AssigneeId); Email names who wrote it. A signed-in caller
        /// is the sender and names the recipient; otherwise the writer is the signer of Email.
        /// </summary>
        public async Task<ResponseType> DocumentAddComment(DocumentPublicComment docCommentDto, string ipAddress)
        {
            var document = await _dbContext.Documents.FirstOrDefaultAsync(d => d.Id == docCommentDto.DocumentId);
            var fileExists = await _dbContext.Files.AnyAsync(f => f.Id == docCommentDto.FileId && f.DocumentId == docCommentDto.DocumentId);
            if (document == null || !fileExists)
            {
                return new ResponseType { StatusCode = 404, Message = "No such document found with the provided id." };
            }

            int userId = _jwtToken.ExtractUserId();
            Assignee? assignee;
            string? author;
            if (userId > 0)
            {
                assignee = await _dbContext.Assignees.FirstOrDefaultAsync(a => a.Id == docCommentDto.AssigneeId && a.DocumentId == document.Id);
                author = (await _dbContext.Users.FindAsync(userId))?.Email;
            }
            else
            {
                assignee = await FindAssigneeAsync(document.Id, docCommentDto.Email);
                author = docCommentDto.Email;
                userId = document.SenderId ?? document.InitiatorId ?? 0;
            }
            if (assignee == null) return NoAssignee();

            var comment = new Overlay
            {
                FileId = docCommentDto.FileId,
                PageNo = docCommentDto.PageNo,
                PositionX = docCommentDto.PositionX,
                PositionY = docCommentDto.PositionY,
                OverlayType = OverlayTypes.IsComment,
                Comment = docCommentDto.Comment,
                Email = author,
                AssigneeId = assignee.Id,
                userId = userId,
                IsChecked = false,
                IpAddress = ipAddress,
                CreatedAt = DateTime.UtcNow,
                UpdatedAd = DateTime.UtcNow
            };
            _dbContext.Overlays.Add(comment);
            _dbContext.Activities.Add(new Activity { DocumentId = document.Id, Type = ActivityType.Comment, IpAddress = ipAddress, TextInput = docCommentDto.Comment, CreatedAt = DateTime.UtcNow });
            _dbContext.DocumentHistories.Add(new DocumentHistory
            {
                DocumentId = document.Id,
                Name = author,
                status = DocumentHistoryStatus.Comment,
                message = $"<b>{System.Net.WebUtility.HtmlEncode(author)}</b> has commented on <b>{System.Net.WebUtility.HtmlEncode(document.Title)}</b>.",
                CreatedAt = DateTime.UtcNow
            });
            await _dbContext.SaveChangesAsync();

            if (author == assignee.Email)
            {
                await _notificationHelper.CreateDocumentNotificationAsync(document.Id, document.WorkspaceId, NotificationType.CommentAdded, document.Title);
            }

            return new ResponseType { StatusCode = 200, Message = "Comment added successfully.", Data = new { comment.Id, comment.Comment, comment.Email, comment.CreatedAt } };
        }

        public async Task<ResponseType> GetDocumentComments(DocumentGetPublicComment docCommentDto)
        {
            var comments = await _dbContext.Overlays
                .Where(o => o.OverlayType == OverlayTypes.IsComment
                    && o.File.DocumentId == docCommentDto.DocumentId
                    && o.FileId == docCommentDto.FileId
                    && o.PageNo == docCommentDto.PageNo
                    && o.PositionX == docCommentDto.PositionX
                    && o.PositionY == docCommentDto.PositionY
                    && o.AssigneeId == docCommentDto.AssigneeId
                    && o.userId == docCommentDto.InitiatorId)
                .OrderBy(o => o.CreatedAt)
                .Select(o => new { o.Id, o.Comment, o.Email, o.CreatedAt })
                .ToListAsync();

            return comments.Count > 0
                ? new ResponseType { StatusCode = 200, Message = "Comments retrieved successfully", Data = comments }
                : new ResponseType { StatusCode = 404, Message = "Data not found" };
        }

        /// <summary>
        /// Runs after each signer's submit. Once the document is Completed, mails the stamped copy
        /// (with the attachments) to every recipient and to the sender, once: before that, or when
        /// its Completed history entry is already written, it does nothing.
        /// </summary>
        [DisableConcurrentExecution(600)]
        public async Task SendDocumentToAllRecipients(int documentId, string senderEmail, string signerEmail, string organizationName)
        {
            var document = await _dbContext.Documents
                .Include(d => d.Assignees)
                .Include(d => d.Attachments)
                .FirstOrDefaultAsync(d => d.Id == documentId);
            if (document == null || document.Status != DocumentStatus.Completed
                || await _dbContext.DocumentHistories.AnyAsync(h => h.DocumentId == documentId && h.status == DocumentHistoryStatus.Completed)) return;

            var (path, pdfBytes) = await _documents.CreateAndGetInitiatedDocument(document);
            document.MergerdFiles = path;

            var attachments = new Dictionary<string, byte[]>();
            foreach (var attachment in document.Attachments)
            {
                attachments[attachment.Name + Path.GetExtension(attachment.FilePath)] = await _documentRepo.DownloadFileContentAsync(await _googleStorage.GenerateSignedUrl(attachment.FilePath));
            }

            var emails = document.Assignees.Select(a => a.Email).Append(senderEmail).Where(e => !string.IsNullOrEmpty(e)).Distinct();
            foreach (var email in emails)
            {
                await _mailSender.SendEmail(email, $"Completed Document: {document.Title}", _docCompletedTemplate.GetTemplate(), pdfBytes, attachments, document.Title + ".pdf");
            }

            _dbContext.DocumentHistories.Add(new DocumentHistory
            {
                DocumentId = document.Id,
                Name = signerEmail,
                status = DocumentHistoryStatus.Completed,
                message = $"<b>{System.Net.WebUtility.HtmlEncode(document.Title)}</b> has been completed and sent to all recipients.",
                CreatedAt = DateTime.UtcNow
            });
            await _dbContext.SaveChangesAsync();

            await _notificationHelper.CreateDocumentNotificationAsync(document.Id, document.WorkspaceId, NotificationType.DocumentCompleted, document.Title);
        }
    }
}
