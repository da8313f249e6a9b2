/*
 * Manually completes a document. It checks the caller from the JWT and loads the document with its
 * attachments, workspace organization and file overlays. It then uploads a replacement file,
 * stores its path on the document, and calls ProcessFinalizedDocument for each receive-copy and
 * each signing assignee in Indexing order, updating their statuses. Finally it adds a history
 * entry and an activity record, sets the document to ManualCompleted with the caller as sender,
 * broadcasts the new status over SignalR and commits. All database writes share one transaction,
 * and any exception rolls it back and returns 500 with the exception message.
 */
using AutoMapper;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.Services;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.FileDtos;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace e_signature_dotnet.Repositories.DocRepo
{
    public partial class DocumentRepo
    {
        /// <summary>
        /// The DTO carries the document id, the uploaded file and the reason text, and the IP
        /// address is used only in the Activity record. It returns 404 when the user or document is
        /// missing, the upload's own status code when the upload fails, and 200 with the loaded
        /// document on success.
        /// </summary>
        public async Task<ResponseType> MannualFinalizeDocument(MannuaFinalizeDto mannuaFinalizeDto, string ipAddress)
        {
            // The transaction spans every SaveChangesAsync below, so the intermediate saves become
            // permanent only at CommitAsync; early returns dispose it uncommitted.
            using var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                var userId = _jwtToken.ExtractUserId();
                var user = await _dbContext.Users.FindAsync(userId);
                if (user == null)
                {
                    return new ResponseType
                    {
                        StatusCode = StatusCodes.Status404NotFound,
                        Message = "No such user found with the provided token/id."
                    };
                }
                var workspace = await _dbContext.UserWorkspaces
                    .Where(uw => uw.IsSelected == true && uw.UserId == userId)
                    .Include(query => query.Workspace)
                    .FirstOrDefaultAsync();
                var workspaceTitle = workspace?.Workspace?.Title ?? "";
                var userName = user.FirstName + " " + user.LastName;
                // Attachments feed ProcessFinalizedDocument, Workspace.Organization supplies the
                // name and logo, and the Files, Overlays and Signature graph goes back in the
                // response Data.
                var document = await _dbContext.Documents
                    .Where(d => d.Id == mannuaFinalizeDto.Id)
                    .Include(d => d.Attachments)
                    .Include(d => d.Workspace)
                    .ThenInclude(w => w.Organization)
                    .Include(d => d.Files)
                    .ThenInclude(f => f.Overlays)
                    .ThenInclude(o => o.Signature)
                    .FirstOrDefaultAsync();
                if (document == null)
                {
                    return new ResponseType
                    {
                        StatusCode = StatusCodes.Status404NotFound,
                        Message = "No such document found with the provided id."
                    };
                }
                // The folder comes from the FilePaths:Files configuration key; the null-forgiving
                // operator passes a missing key on as null instead of stopping here.
                var path = _configuration["FilePaths:Files"];
                var uploadResponse = await _uploadFileService.UploadFile(path!, mannuaFinalizeDto.File);
                // Only a 200 from the upload service counts as success; any other code, such as
                // 400, is returned as-is before any assignee is touched.
                if (uploadResponse.StatusCode == StatusCodes.Status200OK)
                {
                    document.MannualUploadedFile = uploadResponse.FilePath;
                    _dbContext.Update(document);
                    await _dbContext.SaveChangesAsync();
                }
                else
                {
                    return new ResponseType
                    {
                        StatusCode = uploadResponse.StatusCode,
                        Message = "File upload failed."
                    };
                }

                var orgName = document?.Workspace?.Organization?.Name;
                // IgnoreQueryFilters bypasses any global query filters defined for Assignees, and
                // ordering by Indexing fixes the processing order below.
                var copyAssignees = await _dbContext.Assignees
                                           .IgnoreQueryFilters()
                                           .OrderBy(a => a.Indexing)
                                           .Where(a => a.DocumentId == document!.Id && a.Authorization == FileAuthorizationType.ReceiveCopy)
                                           .ToListAsync();
                var signAssignees = await _dbContext.Assignees
                                          .IgnoreQueryFilters()
                                          .OrderBy(a => a.Indexing)
                                          .Where(a => a.DocumentId == document!.Id && a.Authorization == FileAuthorizationType.Sign)
                                          .ToListAsync();
                // myLogo starts as the organization's stored logo path and, when that is
                // non-empty, becomes the path returned by copying it to the public bucket named in
                // options (empty string if unset); with no logo, null or empty is passed on.
                var orgLogo = document?.Workspace?.Organization?.Logo;
                var myLogo = orgLogo;

                if (false == string.IsNullOrEmpty(orgLogo))
                {
                    var resLogo = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgLogo, orgLogo);
                    myLogo = resLogo.FilePath;
                }
                // Each receive-copy assignee is processed in turn with the same attachments,
                // organization name and logo, and only after every call finishes are statuses set
                // to CopySent and saved; two copy assignees mean two calls, then one UpdateRange
                // and one save.
                if (copyAssignees.Count > 0)
                {
                    foreach (var assignee in copyAssignees)
                    {
                        var attachments = document!.Attachments;
                        await ProcessFinalizedDocument(document.Id, document.Title, attachments!, assignee, user, orgName!, myLogo!);
                    }
                    copyAssignees.ForEach(x => x.Status = AssigneeStatus.CopySent);
                    _dbContext.Assignees.UpdateRange(copyAssignees);
                    await _dbContext.SaveChangesAsync();
                }
                // Signing assignees go through the same call in Indexing order, then get Signed
                // status in memory.
                if (signAssignees.Count > 0)
                {
                    foreach (var assignee in signAssignees)
                    {
                        var attachments = document!.Attachments;
                        await ProcessFinalizedDocument(document.Id, document.Title, attachments!, assignee, user, orgName!, myLogo!);
                    }
                    signAssignees.ForEach(x => x.Status = AssigneeStatus.Signed);
                    _dbContext.Assignees.UpdateRange(copyAssignees);
                    await _dbContext.SaveChangesAsync();
                }
                //Document History
                var documentHistory = new DocumentHistory
                {
                    DocumentId = document!.Id,
                    Name = user.FirstName + " " + user.LastName,
                    status = DocumentHistoryStatus.ManualCompleted,
                    reason = mannuaFinalizeDto.Reason,
                    FilePath = uploadResponse.FilePath,
                    message = $"<b>{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has Mannually Completed this document <b>{System.Net.WebUtility.HtmlEncode(document.Title)}</b>.",
                    CreatedAt = DateTime.UtcNow
                };
                // The history entry keeps the reason and the uploaded file path, and its message
                // HTML-encodes the names and title so markup in them shows as text.
                _dbContext.DocumentHistories.Add(documentHistory);
                var productActivity = new Activity
                {
                    IpAddress = ipAddress,
                    DocumentId = document.Id,
                    Type = ActivityType.Created,
                    PerformBy = user.Id,
                    CreatedAt = DateTime.UtcNow
                };
                _dbContext.Activities.Add(productActivity);
                await _dbContext.SaveChangesAsync();
                // Status and SenderId are set only after the history and activity save, so a
                // failure in that save leaves the document status unchanged once the transaction
                // rolls back.
                document.Status = DocumentStatus.ManualCompleted;
                document.SenderId = userId;
                _dbContext.Documents.Update(document);
                await _dbContext.SaveChangesAsync();
                // Every connected SignalR client receives the payload, carrying the status both as
                // the enum and as its name string, e.g. "ManualCompleted".
                await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload
                {
                    DocId = document.Id,
                    Status = document.Status,
                    StringStatus = $"{document.Status}"
                });
                await transaction.CommitAsync();
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status200OK,
                    Message = "Email Sent Successfully",
                    Data = document
                };
            }
            catch (Exception ex)
            {
                // Rolling back discards every save made in this transaction, including the stored
                // file path and assignee statuses.
                await transaction.RollbackAsync();
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.Message
                };
            }
        }
    }
}
