/*
 * Four document operations on DocumentRepo's shared context. The first sets a cancelled, declined,
 * expired or revision-requested document back to Draft, then writes history and activity rows and
 * broadcasts the new status over SignalR. Two more attach or clear a recorded video stored through
 * the Google storage helper. The last mails one assignee the manually uploaded completed file
 * along with the document's attachments, then adds a history row.
 */
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO.Documents;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.Repositories.DocRepo
{
    public partial class DocumentRepo : IDocumentRepo
    {
        /// <summary>
        /// Puts a cancelled, declined, expired or revision-requested document back to Draft, so it
        /// can be prepared and sent again.
        /// </summary>
        public async Task<ResponseType> ReActivateDocumentAsync(DocumentReActivateReasonDto dto, int docId, string ipAddress)
        {
            // Both the acting user, taken from the JWT, and the document must exist; if either is
            // missing, the same 404 is returned.
            var user = await _dbContext.Users.FindAsync(_jwtToken.ExtractUserId());
            var document = await _dbContext.Documents.FirstOrDefaultAsync(d => d.Id == docId);
            if (user == null || document == null)
            {
                return new ResponseType { StatusCode = 404, Message = "No such document found with the provided id." };
            }

            // Any other status, including Draft itself, is refused with a 409.
            if (document.Status != DocumentStatus.Cancelled && document.Status != DocumentStatus.Declined
                && document.Status != DocumentStatus.Expired && document.Status != DocumentStatus.RevisionRequest)
            {
                return new ResponseType { StatusCode = 409, Message = "Only cancelled, declined, expired or revision requested documents can be re-activated." };
            }

            document.Status = DocumentStatus.Draft;
            document.UpdatedAd = DateTime.UtcNow;
            // The history and activity rows are saved in the same SaveChangesAsync call as the
            // status change.
            _dbContext.DocumentHistories.Add(new DocumentHistory
            {
                DocumentId = document.Id,
                Name = $"{user.FirstName} {user.LastName}",
                status = DocumentHistoryStatus.ReActivated,
                message = $"<b>{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has re-activated <b>{System.Net.WebUtility.HtmlEncode(document.Title)}</b>.",
                reason = dto.Reason,
                CreatedAt = DateTime.UtcNow
            });
            _dbContext.Activities.Add(new Activity
            {
                IpAddress = ipAddress,
                DocumentId = document.Id,
                Type = ActivityType.Edited,
                PerformBy = user.Id,
                CreatedAt = DateTime.UtcNow
            });
            await _dbContext.SaveChangesAsync();

            // Sent to all connected clients, and only after the save has completed without
            // throwing.
            await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload { DocId = document.Id, Status = document.Status, StringStatus = document.Status.ToString() });

            return new ResponseType { StatusCode = 200, Message = "Document re-activated successfully." };
        }

        /// <summary>
        /// Stores a video recorded for the document under FilePaths:Attachments and returns its
        /// signed URL.
        /// </summary>
        public async Task<ResponseType> UploadRecordedVideo(UploadRecordedVideoDto dto)
        {
            var document = await _dbContext.Documents.FindAsync(dto.Id);
            if (document == null)
            {
                return new ResponseType { StatusCode = 404, Message = "No such document found with the provided id." };
            }

            // The configured value is the storage folder; the stored path is the folder, a slash,
            // and the file name.
            var path = _configuration["FilePaths:Attachments"];
            // A UTC timestamp to the second goes before the extension; for example, clip.webm
            // becomes clip_yyyyMMddHHmmss.webm.
            var fileName = $"{Path.GetFileNameWithoutExtension(dto.RecordedVideo.FileName)}_{DateTime.UtcNow:yyyyMMddHHmmss}{Path.GetExtension(dto.RecordedVideo.FileName)}";
            var upload = await _googleStorage.UploadFile(path, dto.RecordedVideo, fileName, dto.RecordedVideo.ContentType);
            // If the upload fails, the document is left unchanged and the storage status and
            // message are passed back.
            if (upload.StatusCode != 200)
            {
                return new ResponseType { StatusCode = upload.StatusCode, Message = upload.Message };
            }

            document.AttachmentRecordedVideo = path + "/" + fileName;
            document.RecordingName = dto.RecordingName;
            await _dbContext.SaveChangesAsync();

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Recorded video uploaded successfully.",
                Data = await _googleStorage.GenerateSignedUrl(document.AttachmentRecordedVideo, 30, false)
            };
        }

        public async Task<ResponseType> RemoveRecordedVideo(int docId)
        {
            var document = await _dbContext.Documents.FindAsync(docId);
            if (document == null)
            {
                return new ResponseType { StatusCode = 404, Message = "No such document found with the provided id." };
            }

            // Only the document's references are cleared; this method does not delete the stored
            // file.
            document.AttachmentRecordedVideo = null;
            document.RecordingName = null;
            await _dbContext.SaveChangesAsync();

            return new ResponseType { StatusCode = 200, Message = "Recorded video removed successfully." };
        }

        /// <summary>
        /// Mails one recipient the completed copy of a manually completed document (the uploaded
        /// file) with the document's attachments, and records it in the history.
        /// </summary>
        public async Task ProcessFinalizedDocument(int documentId, string docTitle, ICollection<Attachment> attachments, Assignee assignee, User currentUser, string organizationName, string orgLogo)
        {
            var document = await _dbContext.Documents.FindAsync(documentId);
            // A signed URL for MannualUploadedFile is passed to GetPdfBytes, and the result is
            // sent as the mail's PDF.
            byte[] pdfBytes = GetPdfBytes(await _googleStorage.GenerateSignedUrl(document.MannualUploadedFile, 30));

            var attachmentsList = new Dictionary<string, byte[]>();
            // A null attachments collection is treated as empty.
            foreach (var attachment in attachments ?? new List<Attachment>())
            {
                var fileUrl = await _googleStorage.GenerateSignedUrl(attachment.FilePath, 30, false);
                // Each attachment is keyed by its Name plus the stored file's extension. If two
                // attachments produce the same key, only the last one downloaded is kept.
                attachmentsList[attachment.Name + Path.GetExtension(attachment.FilePath)] = await DownloadFileContentAsync(fileUrl);
            }

            // The PDF is attached under the name docTitle plus ".pdf".
            await _mailSender.SendEmail(assignee.Email, $"Completed Document: {docTitle}", _docCompletedTemplate.GetTemplate(), pdfBytes, attachmentsList, docTitle + ".pdf");

            // The history row is written only after SendEmail returns; if sending throws, nothing
            // is recorded.
            _dbContext.DocumentHistories.Add(new DocumentHistory
            {
                DocumentId = documentId,
                Name = $"{assignee.FirstName} {assignee.LastName}",
                status = DocumentHistoryStatus.CopyReceived,
                message = $"<b>{System.Net.WebUtility.HtmlEncode(assignee.FirstName)} {System.Net.WebUtility.HtmlEncode(assignee.LastName)}</b> has received the completed copy of <b>{System.Net.WebUtility.HtmlEncode(docTitle)}</b> from <b>{System.Net.WebUtility.HtmlEncode(currentUser.FirstName)} {System.Net.WebUtility.HtmlEncode(currentUser.LastName)}</b> via email",
                CreatedAt = DateTime.UtcNow
            });
            await _dbContext.SaveChangesAsync();
        }
    }
}
