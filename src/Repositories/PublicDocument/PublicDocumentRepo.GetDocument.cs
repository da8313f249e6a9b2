/*
 * Serves a document to a public recipient, identified by document id and email, and returns a
 * ResponseType instead of throwing. It loads a projection of the document in one of four statuses,
 * finds the matching assignee, and rejects completed or already-signed cases with 409 and expired
 * documents with 410. On an assignee's first view it moves the assignee and document to Viewed,
 * broadcasts the change over SignalR and writes a history entry. It then adds attachments, files
 * with their overlays, sender, settings, workspace and video links, turning storage paths into
 * signed URLs through _googleStorage. All database work runs inside one transaction that is
 * committed only on the success path and rolled back on every early return or exception.
 */
using AutoMapper;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO.PublicDocumentDto;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.PublicDocumentDto;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.SignalRChatHub;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using static Google.Apis.Requests.BatchRequest;

namespace e_signature_dotnet.Repositories.PublicDocument
{
    public partial class PublicDocumentRepo : IPublicDocumentRepo
    {
        /// <summary>
        /// Status codes tell the caller which case was hit: 200 success, 404 missing document or
        /// assignee, 409 completed or signed, 410 expired, 500 any exception with its message.
        /// </summary>
        public async Task<ResponseType> GetDocument(PublicDocumentGetDto documentGetDto)
        {
            var response = new ResponseType();
            // The only writes happen in the first-view branch, across two SaveChangesAsync calls;
            // the transaction makes the status changes and the history row commit together at the
            // end.
            await using var connection = await _dbContext.Database.BeginTransactionAsync();

            try
            {
                // The status filter makes drafts or any status outside these four look exactly
                // like an unknown id, since both yield null and a 404. AsNoTracking plus the
                // projection means newDoc is a plain DTO that can be filled in freely below
                // without touching the database.
                var newDoc = await _dbContext.Documents.AsNoTracking().Where(
             d => d.Id == documentGetDto.DocumentId &&
             (
             d.Status == Configurations.Enums.DocumentStatus.Sent ||
             d.Status == Configurations.Enums.DocumentStatus.Completed ||
             d.Status == Configurations.Enums.DocumentStatus.Viewed ||
             d.Status == Configurations.Enums.DocumentStatus.Expired
             )).Select(query => new PublicViewDto
             {
                 AttachmentLink = query.AttachmentLink,
                 AttachmentVideo = query.AttachmentVideo,
                 CreatedAt = query.CreatedAt,
                 CustomLink = query.CustomLink,
                 EmailMessage = query.EmailMessage,
                 EmailSubject = query.EmailSubject,
                 Id = query.Id,
                 IsDeleted = query.IsDeleted,
                 SendingOption = query.SendingOption,
                 Status = query.Status,
                 Title = query.Title,
                 Type = query.Type,
                 SenderId = query.SenderId,
                 WorkspaceId = query.WorkspaceId,
                 whome = query.whome,

                 RecordingName = query.RecordingName,
                 AttachmentRecordedVideo = query.AttachmentRecordedVideo,
                 AttachmentVideoExpirationDate = query.AttachmentVideoExpirationDate
             }).FirstOrDefaultAsync();

                // Rolling back before each early return ends the transaction explicitly instead of
                // leaving it to disposal.
                if (newDoc == null)
                {
                    await connection.RollbackAsync();
                    response.StatusCode = 404;
                    response.Message = "No such document found with the provided id.";
                    return response;
                }

                // The email must match exactly and belong to this document; if several rows match,
                // FirstOrDefaultAsync takes whichever the database returns first, as there is no
                // ordering.
                var assignee = await _dbContext.Assignees.AsNoTracking().Where(
             a => a.Email == documentGetDto.Email
             && a.DocumentId == newDoc.Id
             ).FirstOrDefaultAsync();

                if (assignee == null)
                {
                    await connection.RollbackAsync();
                    response.StatusCode = 404;
                    response.Message = "No assignee found with the provided email, please contact your admin for more details.";
                    return response;
                }

                // Evaluated before the Expired check, so a Completed document always gets 409,
                // never 410; a signed assignee is also refused while the document itself is still
                // Sent or Viewed.
                if (newDoc.Status == Configurations.Enums.DocumentStatus.Completed || assignee.Status == src.Configurations.Enums.AssigneeStatus.Signed)
                {
                    await connection.RollbackAsync();
                    response.StatusCode = 409;
                    response.Message = "You cannot preview this document. This document has already been completed.";
                    return response;
                }

                if (newDoc.Status == Configurations.Enums.DocumentStatus.Expired)
                {
                    // If no workspace matches, or it has no organization, the dereference in the
                    // response below throws and the catch turns it into a 500.
                    var workspace = await _dbContext.Workspaces.Include(query => query.Organization).Where(
                        query => query.Id == newDoc.WorkspaceId).FirstOrDefaultAsync();
                    await connection.RollbackAsync();

                    // 410 still returns the document, the assignee entity and the organization
                    // owner's user id, so the client has what it needs to ask for a renewal.
                    response.StatusCode = 410;
                    response.Data = new
                    {
                        doc = newDoc,
                        assignee = assignee,
                        adminId = workspace.Organization.UserId
                    };

                    response.Message = $"This document has been expired. Please request for a renewal or new document!";
                    return response;
                }

                //Assigning Assignee to DTO
                newDoc.Assignee = new PublicAssigneeViewDto
                {
                    Id = assignee.Id,
                    Email = assignee.Email,
                    Authorization = assignee.Authorization,
                    IsPasswordRequired = !string.IsNullOrEmpty(assignee.FilePassword),
                    FirstName = assignee.FirstName,
                    LastName = assignee.LastName
                };

                // Only the Sent to Viewed transition triggers writes, so repeat visits by the same
                // assignee do not update statuses, broadcast or add history again. The assignee
                // was read without tracking, so Update attaches it and marks every column as
                // modified.
                if (assignee.Status == src.Configurations.Enums.AssigneeStatus.Sent)
                {
                    assignee.Status = src.Configurations.Enums.AssigneeStatus.Viewed;
                    _dbContext.Assignees.Update(assignee);

                    // At this point the document can only be Sent or Viewed, because Completed and
                    // Expired returned earlier; it is set to Viewed either way.
                    var doc = await _dbContext.Documents.FindAsync(newDoc.Id);
                    if (doc != null)
                    {
                        doc.Status = Configurations.Enums.DocumentStatus.Viewed;
                        _dbContext.Documents.Update(doc);
                    }
                    // Saves both status changes; the transaction is still open, so nothing is
                    // final until the commit.
                    await _dbContext.SaveChangesAsync();

                    // The hub broadcasts to every connected client, not only to the sender,
                    // sending the numeric status together with its enum name.
                    await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload
                    {
                        DocId = doc.Id,
                        Status = doc.Status,
                        StringStatus = doc.Status.ToString()
                    });

                    // The message embeds bold markup, so the names inside it are HTML-encoded,
                    // while Name stores them unencoded.
                    var history = new DocumentHistory()
                    {
                        DocumentId = newDoc.Id,
                        Name = $"{assignee.FirstName} {assignee.LastName}",
                        status = src.Configurations.Enums.DocumentHistoryStatus.Viewed,
                        message = $"This document has been viewed by <b>{System.Net.WebUtility.HtmlEncode(assignee.FirstName)} {System.Net.WebUtility.HtmlEncode(assignee.LastName)}</b>",
                        CreatedAt = DateTime.UtcNow
                    };
                    _dbContext.DocumentHistories.Add(history);
                    // A second save for the history row, still inside the same transaction.
                    await _dbContext.SaveChangesAsync();
                }

                // When there are no attachments, Attachments keeps the default value of
                // PublicViewDto.
                var attachments = await _dbContext.Attachments.AsNoTracking().Where(query => query.DocumentId == newDoc.Id).ToListAsync();
                if (attachments.Count > 0)
                {
                    newDoc.Attachments = attachments.Select(attachment => new PublicDocumentAttachmentDto()
                    {
                        Id = attachment.Id,
                        FilePath = attachment.FilePath,
                        Name = attachment.Name,
                        DocumentId = attachment.DocumentId
                    }).ToList();
                }

                // Files come back ordered by Index with their FileLinks included, so the response
                // preserves the document's page order.
                var files = await _dbContext.Files.AsNoTracking()
                    .Include(query => query.FileLinks)
                    .Where(query => query.DocumentId == newDoc.Id)
                    .OrderBy(query => query.Index).ToListAsync();

                if (files.Count > 0)
                {
                    var tasks = new List<PublicViewFilesDto>();
                    foreach (var file in files)
                    {
                        // Signed URLs are generated one file at a time and awaited in sequence; a
                        // file with no stored content keeps a null FileContent.
                        var newFile = new PublicViewFilesDto
                        {
                            Id = file.Id,
                            Title = file.Title,
                            Index = file.Index,
                            Size = file.Size,
                            FileContent = file.FileContent != null ? await _googleStorage.GenerateSignedUrl(file.FileContent) : null,
                            FileLinks = file.FileLinks.Select(query => new FileLinksPublicViewDto
                            {
                                Id = query.Id,
                                Left = query.Left,
                                Top = query.Top,
                                Height = query.Height,
                                Width = query.Width,
                                Label = query.Label,
                                Index = query.Index,
                                Link = query.Link,
                                FileId = query.FileId,
                                PageNo = query.PageNo
                            }).ToList()
                        };

                        // One overlay query runs per file, so a document with N files costs N
                        // extra round trips.
                        var overlays = await _dbContext.Overlays.AsNoTracking().Where(query => query.FileId == newFile.Id).Include(query => query.Signature).ToListAsync();
                        if (overlays.Count > 0)
                        {
                            newFile.Overlays = new List<PublicViewOverlaysDto>();
                            foreach (var overlay in overlays)
                            {
                                // Holds the signed URL of the signature image; the empty default
                                // is never sent, because the Signature DTO is only built when a
                                // signature exists.
                                var ids = "";
                                if (overlay.Signature != null)
                                {
                                    var img = await _googleStorage.GenerateSignedUrl(overlay.Signature.Image);
                                    ids = img;
                                }
                                // OverlayType goes out as the enum's name string rather than its
                                // number.
                                var newOverlay = new PublicViewOverlaysDto
                                {
                                    Id = overlay.Id,
                                    PositionX = overlay.PositionX,
                                    IsRequired = overlay.IsRequired,
                                    IsMultilines = overlay.IsMultilines,
                                    PositionY = overlay.PositionY,
                                    Height = overlay.Height,
                                    Width = overlay.Width,
                                    PageNo = overlay.PageNo,
                                    OverlayType = overlay.OverlayType.ToString(),
                                    OverlayText = overlay.OverlayText,
                                    TextDescription = overlay.TextDescription,
                                    IsChecked = overlay.IsChecked,
                                    OverlayDate = overlay.OverlayDate,
                                    Email = overlay.Email,
                                    FileId = overlay.FileId,
                                    AssigneeId = overlay.AssigneeId,
                                    CreatedAt = overlay.CreatedAt,
                                    UpdatedAd = overlay.UpdatedAd
                                };

                                if (overlay.Signature != null)
                                {
                                    newOverlay.Signature = new PublicViewSignatureDto()
                                    {
                                        Id = overlay.Signature.Id,
                                        Image = ids
                                    };
                                }

                                newFile.Overlays.Add(newOverlay);
                            }
                        }
                        // Despite its name, tasks collects the finished file DTOs; they are
                        // assigned only when at least one file exists.
                        tasks.Add(newFile);
                    }
                    newDoc.Files = tasks;
                }

                // A missing sender leaves Sender unset instead of failing the request.
                var user = await _dbContext.Users.AsNoTracking().Where(query => query.Id == newDoc.SenderId).FirstOrDefaultAsync();
                if (user != null)
                {
                    newDoc.Sender = new PublicSenderDto
                    {
                        Id = user.Id,
                        Email = user.Email,
                        FullName = $"{user.FirstName} {user.LastName}",
                    };

                    // The profile image becomes a signed URL only when a path is stored, so
                    // ImageUrl stays unset otherwise.
                    if (!string.IsNullOrEmpty(user.ImageProfile))
                    {
                        newDoc.Sender.ImageUrl = await _googleStorage.GenerateSignedUrl(user.ImageProfile);
                    }
                }

                //fetching document settings
                var settings = await _dbContext.DocumentSettings.AsNoTracking().Where(a => a.DocumentId == newDoc.Id).FirstOrDefaultAsync();
                // Without a settings row, Settings stays unset; the client must handle its
                // absence.
                if (settings != null)
                {

                    newDoc.Settings = new PublicDocumentSetting
                    {
                        Id = settings.Id,
                        expireAfter = settings.expireAfter,
                        ReminderInterval = settings.ReminderInterval,
                        ReminderMedium = settings.ReminderMedium,
                        StatusNotificationMedium = settings.StatusNotificationMedium,
                        ChatNotificationMedium = settings.ChatNotificationMedium,
                        DocumentShare = settings.DocumentShare,
                        SignatureDelegation = settings.SignatureDelegation,
                        DownloadUnsignedDocument = settings.DownloadUnsignedDocument,
                        DownloadAttachment = settings.DownloadAttachment,
                        DownloadInitiatedDocument = settings.DownloadIntiatedDocument,
                        AddAttachment = settings.AddAttachment,
                        DocumentId = settings.DocumentId,
                        CreatedAt = settings.CreatedAt,
                        UpdatedAd = settings.UpdatedAd,
                    };
                }

                // Workspace and organization are read again, this time without tracking, for
                // display data; a workspace without an Organization makes the next lines throw,
                // which the catch turns into a 500.
                var organization = await _dbContext.Workspaces.AsNoTracking().Include(query => query.Organization)
                    .Where(query => query.Id == newDoc.WorkspaceId).FirstOrDefaultAsync();

                if (organization != null)
                {
                    var workspace = new PublicViewWorkspaceDto();
                    workspace.WorkSpaceId = organization.Id;
                    workspace.WorkSpaceName = organization.Title;
                    workspace.OrganizationTitle = organization.Organization.Name;

                    if (!string.IsNullOrEmpty(organization.Organization.Logo))
                    {
                        workspace.OrganizationLogo = await _googleStorage.GenerateSignedUrl(organization.Organization.Logo);
                    }

                    newDoc.Workspace = workspace;
                }


                //-----handling video expiration
                int remainingMinutes = 1;

                // A null expiration date means the videos have no time limit and get
                // default-lifetime URLs in the else branch below.
                if (newDoc.AttachmentVideoExpirationDate.HasValue)
                {
                    // Example: with 2 days 3 hours left, TotalMinutes is 3060 and TotalDays 2.125,
                    // so remainingMinutes is 3060, remainingDays 2 and the warning reads "Video
                    // expires in 2 days". The int casts truncate toward zero, so with half a
                    // minute left isExpired is false but remainingMinutes is 0, and the videos are
                    // withheld.
                    var timeRemaining = newDoc.AttachmentVideoExpirationDate.Value - DateTime.UtcNow;
                    remainingMinutes = (int)timeRemaining.TotalMinutes;
                    int remainingDays = (int)timeRemaining.TotalDays;
                    var isExpired = timeRemaining.TotalMinutes <= 0;

                    newDoc.RemainingDaysUntilExpiration = remainingDays;
                    newDoc.IsVideoExpired = isExpired;

                    // Each signed URL's lifetime is the remaining minutes, so a link cannot
                    // outlive the video's expiration.
                    if (remainingMinutes > 0)
                    {
                        //videos are accessible
                        newDoc.AttachmentVideo = newDoc.AttachmentVideo != "" && newDoc.AttachmentVideo != null ?
                        await _googleStorage.GenerateSignedUrl(newDoc.AttachmentVideo, remainingMinutes, false) : null;

                        newDoc.AttachmentRecordedVideo = newDoc.AttachmentRecordedVideo != "" && newDoc.AttachmentRecordedVideo != null ? await _googleStorage.GenerateSignedUrl(newDoc.AttachmentRecordedVideo, remainingMinutes, false) : null;

                        // Exactly one day left gives the singular "day"; with under a day left,
                        // remainingDays is 0 and no warning is set, although the links are still
                        // issued.
                        if (remainingDays <= 7 && remainingDays > 0)
                        {
                            newDoc.ExpirationWarning = $"Video expires in {remainingDays} day{(remainingDays != 1 ? "s" : "")}";
                        }
                        else if (remainingDays > 7)
                        {
                            // More than seven days left produces the same sentence, always plural.
                            newDoc.ExpirationWarning = $"Video expires in {remainingDays} days";
                        }

                    }
                    else
                    {
                        //videos are no more accessible
                        newDoc.AttachmentVideo = null;
                        newDoc.AttachmentRecordedVideo = null;
                        // Both video fields are cleared so the client gets no storage path or link
                        // for an expired video.
                        newDoc.ExpirationMessage = "This video has expired and is no longer available";
                    }
                }
                else
                {
                    //expireAt is null so we just have to generate the signed urls as the video is still uploaded

                    if (!string.IsNullOrEmpty(newDoc.AttachmentVideo))
                    {
                        // Uses the overload without a lifetime argument, so the URL gets whatever
                        // default _googleStorage applies.
                        newDoc.AttachmentVideo = await _googleStorage.GenerateSignedUrl(newDoc.AttachmentVideo);
                    }

                    if (!string.IsNullOrEmpty(newDoc.AttachmentRecordedVideo))
                    {
                        newDoc.AttachmentRecordedVideo = await _googleStorage.GenerateSignedUrl(newDoc.AttachmentRecordedVideo);
                    }

                }


                // Commit comes last, after all reads and URL generation, so a failure anywhere
                // above undoes the first-view writes.
                await connection.CommitAsync();
                response.StatusCode = 200;
                response.Message = "Document fetched successfully.";
                response.Data = newDoc;
            }
            catch (Exception ex)
            {
                // Any exception, including the null dereferences noted above, rolls back the
                // transaction and returns the exception's message to the caller with a 500.
                await connection.RollbackAsync();
                response.StatusCode = 500;
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
