/*
 * Exposes three document operations that each report their outcome as a ResponseType carrying an
 * HTTP status code and message. Renaming changes a document's title inside a database transaction.
 * Fetching an attachment first records a Downloaded history entry for the calling user, then
 * returns a signed storage URL. The audit trail lookup returns a signed URL for the file stored on
 * a history entry. The rename and audit trail methods turn exceptions into 500 responses, while
 * the attachment method rethrows them.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Utils;
using e_signature_dotnet.src.Configurations.Enums;
using Microsoft.EntityFrameworkCore.Storage;
using ClosedXML.Excel;
using Hangfire.Storage;
using e_signature_dotnet.Models;
using e_signature_dotnet.DTO;
using Document = e_signature_dotnet.Models.Document;
using e_signature_dotnet.src.DTO;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using e_signature_dotnet.src.Utils.GoogleStorage;
using System.ComponentModel.DataAnnotations.Schema;
using e_signature_dotnet.src.Models;


namespace e_signature_dotnet.src.Services.Documents;

    public partial class Documents : ControllerBase, IDocuments
    {
        public async Task<ResponseType> RenameDocument(int id, string name)
        {
            // The transaction wraps the title change so that a failed save can be rolled back in
            // the catch block.
            var transaction = await _dbContext.Database.BeginTransactionAsync();
            try {
                // A null or empty name is rejected with 409, but a whitespace-only name such as "
                // " passes this check.
                if (string.IsNullOrEmpty(name))
                {
                    return new ResponseType()
                    {
                        StatusCode = StatusCodes.Status409Conflict,
                        Message = "document name cannot be empty."

                    };
                }
                var document = await _dbContext.Documents.FindAsync(id);
                if (document == null)
                    return new ResponseType()
                    {
                        StatusCode = StatusCodes.Status404NotFound,
                        Message = "document not found."

                    };
                document.Title = name;
                // Update marks every property of the entity as modified, so SaveChanges writes all
                // columns and not only Title.
                _dbContext.Documents.Update(document);
                await _dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
                   return new ResponseType()
                    {
                        StatusCode = StatusCodes.Status200OK,
                        Message = "document name updated successfully."

                    };
            }
            catch (Exception ex)
            {
                // The rollback discards any uncommitted change, and the exception message becomes
                // the body of the 500 response.
                await transaction.RollbackAsync();
                return new ResponseType()
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseType> GetAttachmentById(int id)
        {
            ResponseType response = new ResponseType();
            try
            {
                // The caller's id is read from the token claims, and that user's first and last
                // names are used in the history entry.
                int userId = _jwtToken.ExtractUserId();
                var authUser = await _dbContext.Users.FindAsync(userId);
                var attachment = await _dbContext.Attachments.FindAsync(id);
                if (attachment == null)
                {
                    response.StatusCode = StatusCodes.Status404NotFound;
                    response.Message = "Attachment not found.";
                    return response;
                }

                // The entry is linked to the attachment's document, so the download appears in
                // that document's history. Name keeps the raw names, while message HTML-encodes
                // them because it embeds them in <b> markup.
                var documentHistory = new DocumentHistory
                {
                    DocumentId = attachment.DocumentId,
                    Name = $"{authUser.FirstName} {authUser.LastName}",
                    status = DocumentHistoryStatus.Downloaded,
                    message = $"<b>{System.Net.WebUtility.HtmlEncode(authUser.FirstName)} {System.Net.WebUtility.HtmlEncode(authUser.LastName)}</b> has downloaded the <b>{System.Net.WebUtility.HtmlEncode(attachment.Name)}</b> attachment.",
                    CreatedAt = DateTime.UtcNow
                };

                _dbContext.DocumentHistories.Add(documentHistory);
                // The history entry is saved before the signed URL is requested, so the Downloaded
                // record remains even if URL generation then throws.
                await _dbContext.SaveChangesAsync();
                response.StatusCode = StatusCodes.Status200OK;
                response.Message = "Attachment found.";
                response.Data = await _googleStorage.GenerateSignedUrl(attachment.FilePath);
                return response;
            }
            catch (Exception)
            {

                // Errors are rethrown as they are, rather than being converted into a 500 response
                // as the other two methods do.
                throw;
            }
        }
        public async Task<ResponseType> AuditTrailPDF(int trialId)
        {
            var response = new ResponseType();
            try
            {
                var trial = await _dbContext.DocumentHistories.Where(x => x.Id == trialId).FirstOrDefaultAsync();
                if (trial == null)
                {
                    response.StatusCode = StatusCodes.Status404NotFound;
                    response.Message = "Audit trail not found.";
                    return response;
                }
                // A history entry with no stored file path gets 409 rather than 404, which keeps
                // it apart from a missing entry.
                if (string.IsNullOrEmpty(trial.FilePath))
                {
                    response.StatusCode = StatusCodes.Status409Conflict;
                    response.Message = "File not found.";
                    return response;
                }
                else
                {
                    // Data carries a signed URL for the stored path, not the file contents.
                    var data = await _googleStorage.GenerateSignedUrl(trial.FilePath);
                    response.StatusCode = StatusCodes.Status200OK;
                    response.Message = "File path retrived successfully.";
                    response.Data = data;
                    return response;
                }

            }
            catch (Exception e)
            {
                response.StatusCode = StatusCodes.Status500InternalServerError;
                // When the exception wraps another one, the inner message is reported; otherwise
                // the outer message is used.
                response.Message = e.InnerException?.Message ?? e.Message;
                return response;
            }
        }
    }
