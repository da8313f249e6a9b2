/*
 * Loads one document from the caller's selected workspace and turns it into a response object, and
 * also soft-deletes documents and saves typed text into overlays. GetDocumentsIdAsync resolves the
 * user from the JWT, finds the selected workspace, and loads the document untracked. It then swaps
 * stored paths for storage URLs, partly through FetchDocumentDataAsync. Last, it projects files,
 * overlays and signatures into anonymous objects with dates formatted in the client's timezone.
 * DeleteDocumentAsync and UpsertOverlayText write through the shared _dbContext and add an
 * Activity row for each change.
 */
using AutoMapper;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace e_signature_dotnet.src.Services.Documents
{

    public partial class Documents : ControllerBase,IDocuments
    {
        /// <summary>
        /// Returns 409 without a selected workspace, 404 if the id is not in that workspace, 500 on
        /// any exception, and otherwise 200 with the projected document in Data.
        /// </summary>
        public async Task<ResponseType> GetDocumentsIdAsync(int id)
        {
            try
            {
                // The user id comes only from the token, so a caller can read documents only from
                // workspaces linked to their own user id.
                var UserId = _jwtToken.ExtractUserId();

                // Get active workspace
                var activeWorkspace = await _dbContext.UserWorkspaces
                    .FirstOrDefaultAsync(uw => uw.UserId == UserId && uw.IsSelected == true);

                // Only the workspace row with IsSelected set counts; if the user has several
                // selected rows, FirstOrDefaultAsync just takes one.
                if (activeWorkspace == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 409, 
                        Message = "No active workspace found. Please activate one of your workspaces."
                    };
                }

                // Loaded so FetchDocumentDataAsync gets the caller's id and email; the method
                // reads activeUser without a null check.
                var activeUser = await _dbContext.Users
                   .Where(query => query.Id == UserId).FirstOrDefaultAsync();

                var workspaceId = activeWorkspace.WorkspaceId;

                // Filtering on both workspace and id means a document id from another workspace
                // gives 404. IgnoreQueryFilters turns off global query filters for this query, so
                // rows they would hide are still loaded. AsNoTracking means every URL and email
                // rewritten below changes only the returned objects and is never saved. Assignees
                // come sorted by Indexing through a filtered include.
                var document = await _dbContext.Documents.Where(d => d.WorkspaceId == workspaceId && d.Id == id)
                                                         .Include(d => d.Files).ThenInclude(f => f.Overlays).ThenInclude(o => o.Signature)
                                                         .Include(d => d.Files).ThenInclude(d => d.FileLinks)
                                                         .Include(d => d.DocumentSetting)
                                                         .IgnoreQueryFilters()
                                                         .Include(d => d.Assignees.OrderBy(x => x.Indexing)).ThenInclude(a => a.Overlays)
                                                         .Include(d => d.Attachments)
                                                         .AsNoTracking()
                                                         .FirstOrDefaultAsync();

                // Each attachment's FilePath is replaced by the FilePath that the upload service
                // returns for it. The null guard is needed because this loop runs before the 404
                // check below.
                if (document != null && document.Attachments.Any())
                {
                    foreach (var att in document.Attachments)
                    {
                         var response = await _uploadFileService.GetFile(att.FilePath);
                         att.FilePath = response.FilePath;
                    }
                }

                // This is reached only after the attachment loop, which skipped a null document.
                if (document == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Data not found." };
                }
                int currentMinutes = 1;
                // Stays null when there is no expiration date, when the video has expired, or when
                // less than one whole day remains.
                string expirationWarning = null;

                if (document.AttachmentVideoExpirationDate.HasValue)
                {
                    var expirationDate = document.AttachmentVideoExpirationDate.Value;
                    // The TimeSpan is negative once the date has passed. Both casts below truncate
                    // toward zero, so 90 seconds past expiry gives 0 minutes and counts as
                    // expired.
                    var timeRemaining = expirationDate - DateTime.UtcNow;
                    
                    // Calculate minutes remaining for URL generation (if > 0)
                    currentMinutes = (int)timeRemaining.TotalMinutes;
                    
                    // Calculate remaining whole days
                    int? remainingDays = (int)timeRemaining.TotalDays;

                    // Example: 3 days 4 hours left gives 4560 minutes and 3 days, so the warning
                    // is "Video expires in 3 days". With 1 day 2 hours it is "Video expires in 1
                    // day". With 10 hours it is 600 minutes and 0 days, so the URLs are signed but
                    // no warning is set.
                    if (currentMinutes > 0)
                    {
                        // The uploaded video URL is signed for exactly the minutes left until
                        // expiration. The recorded video gets a fixed 30 instead. An empty or null
                        // path stays null.
                        document.AttachmentVideo = document.AttachmentVideo != "" && document.AttachmentVideo != null
                            ? await _googleStorage.GenerateSignedUrl(document.AttachmentVideo, currentMinutes,false)
                            : null;
                        document.AttachmentRecordedVideo = document.AttachmentRecordedVideo != "" && document.AttachmentRecordedVideo != null
                            ? await _googleStorage.GenerateSignedUrl(document.AttachmentRecordedVideo, 30,false)
                            : null;

                        // Set warning message if expiring soon (within 7 days)
                        if (remainingDays.HasValue && remainingDays.Value <= 7 && remainingDays.Value > 0)
                        {
                            expirationWarning = $"Video expires in {remainingDays.Value} day{(remainingDays.Value != 1 ? "s" : "")}";
                        }
                        else if (remainingDays.HasValue && remainingDays.Value > 7)
                        {
                            // Any value above 7 is at least 8, so the plural is always right here.
                            expirationWarning = $"Video expires in {remainingDays.Value} days";
                        }
                    }
                    else
                    {
                        // After expiry both fields are cleared, so the response holds no stored
                        // path or link for either video.
                        document.AttachmentVideo = null;
                        document.AttachmentRecordedVideo = null;
                    }
                }
                else
                {
                    // Handle case where expiration date is null
                    if (!string.IsNullOrEmpty(document.AttachmentVideo))
                    {
                        // With no expiration date, both videos get the fixed 30 that is used
                        // elsewhere for short-lived links.
                        document.AttachmentVideo = await _googleStorage.GenerateSignedUrl(document.AttachmentVideo, 30,false);
                    }
                    if (!string.IsNullOrEmpty(document.AttachmentRecordedVideo))
                    {
                        document.AttachmentRecordedVideo = await _googleStorage.GenerateSignedUrl(document.AttachmentRecordedVideo, 30,false);
                    }
                }

                // Must run before the projection below, which copies FileContent,
                // SignedFileContent and Signature.Image as this call leaves them.
                await FetchDocumentDataAsync(document, activeUser.Id, activeUser.Email);

                if (document.Files.Any())
                {
                    // Sorting by Index fixes the order in which the projected files appear in the
                    // response.
                    document.Files = document.Files.OrderBy(x => x.Index).ToList();
                }

                // Initialize timezone helper with defaults
                var defaultTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                // These fallbacks apply only when the helper returns null, not when it returns an
                // empty string.
                var dateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                // Unlike the date format, the time format goes to ToString unconverted, so it must
                // already be a .NET pattern such as "h:mm tt".
                var timeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                // Convert document dates
                var formattedCreatedAt = _timezoneHelper.ConvertToLocalTime(document.CreatedAt, defaultTimezone);
                // UpdatedAd is nullable only on the document. On files, overlays and signatures it
                // is converted directly.
                var formattedUpdatedAt = document.UpdatedAd != null ? 
                    _timezoneHelper.ConvertToLocalTime(document.UpdatedAd.Value, defaultTimezone) : (DateTime?)null;

                // Create sanitized files data
                var sanitizedFiles = new List<object>();
                // Only the members listed in these anonymous objects reach the response. FileLinks
                // is loaded by the query, but it is not copied into the file projection.
                if (document.Files != null && document.Files.Any())
                {
                    foreach (var file in document.Files)
                    {
                        // Every timestamp in the tree goes through the same timezone, so all the
                        // formatted strings in one response agree.
                        var fileCreatedAt = _timezoneHelper.ConvertToLocalTime(file.CreatedAt, defaultTimezone);
                        var fileUpdatedAt = _timezoneHelper.ConvertToLocalTime(file.UpdatedAd, defaultTimezone);

                        var sanitizedOverlays = new List<object>();
                        if (file.Overlays != null && file.Overlays.Any())
                        {
                            foreach (var overlay in file.Overlays)
                            {
                                var overlayCreatedAt = _timezoneHelper.ConvertToLocalTime(overlay.CreatedAt, defaultTimezone);
                                var overlayUpdatedAt = _timezoneHelper.ConvertToLocalTime(overlay.UpdatedAd, defaultTimezone);

                                // Stays null when the overlay has no signature, and is serialized
                                // that way.
                                object sanitizedSignature = null;
                                if (overlay.Signature != null)
                                {
                                    var signatureCreatedAt = _timezoneHelper.ConvertToLocalTime(overlay.Signature.CreatedAt, defaultTimezone);
                                    var signatureUpdatedAt = _timezoneHelper.ConvertToLocalTime(overlay.Signature.UpdatedAt, defaultTimezone);

                                    // The Image here is the URL set by FetchDocumentDataAsync,
                                    // unless the document was ManualCompleted, in which case it is
                                    // the stored value.
                                    sanitizedSignature = new
                                    {
                                        overlay.Signature.Id,
                                        overlay.Signature.Image,
                                        overlay.Signature.UserId,
                                        overlay.Signature.User,
                                        overlay.Signature.IsDeleted,
                                        overlay.Signature.CreatedAt,
                                        overlay.Signature.UpdatedAt,
                                        CreatedAtFormatted = signatureCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat),
                                        CreatedAtDateOnly = signatureCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat)),
                                        CreatedAtTimeOnly = signatureCreatedAt.ToString(timeFormat),
                                        UpdatedAtFormatted = signatureUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat),
                                        UpdatedAtDateOnly = signatureUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat)),
                                        UpdatedAtTimeOnly = signatureUpdatedAt.ToString(timeFormat)
                                    };
                                }

                                // Email here may be the caller's email, put in by
                                // FetchDocumentDataAsync for unassigned overlays in some statuses.
                                sanitizedOverlays.Add(new
                                {
                                    overlay.Id,
                                    overlay.PositionX,
                                    overlay.PositionY,
                                    overlay.Height,
                                    overlay.Width,
                                    overlay.PageNo,
                                    overlay.OverlayType,
                                    overlay.TextDescription,
                                    overlay.IsChecked,
                                    overlay.OverlayDate,
                                    overlay.OverlayText,
                                    overlay.IpAddress,
                                    overlay.Email,
                                    overlay.Label,
                                    overlay.SignatureId,
                                    Signature = sanitizedSignature,
                                    overlay.AssigneeId,
                                    overlay.userId,
                                    overlay.FileId,
                                    overlay.CreatedAt,
                                    overlay.UpdatedAd,
                                    CreatedAtFormatted = overlayCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat),
                                    CreatedAtDateOnly = overlayCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat)),
                                    CreatedAtTimeOnly = overlayCreatedAt.ToString(timeFormat),
                                    UpdatedAtFormatted = overlayUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat),
                                    UpdatedAtDateOnly = overlayUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat)),
                                    UpdatedAtTimeOnly = overlayUpdatedAt.ToString(timeFormat)
                                });
                            }
                        }

                        // The file projection keeps both the raw timestamps and three formatted
                        // variants: date and time, date only, and time only.
                        sanitizedFiles.Add(new
                        {
                            file.Id,
                            file.Title,
                            file.Size,
                            file.FileContent,
                            file.SignedFileContent,
                            file.Index,
                            file.DocumentId,
                            Overlays = sanitizedOverlays,
                            file.CreatedAt,
                            file.UpdatedAd,
                            CreatedAtFormatted = fileCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat),
                            CreatedAtDateOnly = fileCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat)),
                            CreatedAtTimeOnly = fileCreatedAt.ToString(timeFormat),
                            UpdatedAtFormatted = fileUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat),
                            UpdatedAtDateOnly = fileUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat)),
                            UpdatedAtTimeOnly = fileUpdatedAt.ToString(timeFormat)
                        });
                    }
                }

                // Return document data with timezone-properly formatted dates
                var responseData = new
                {
                    document.Id,
                    document.Title,
                    document.Slug,
                    document.Type,
                    document.Status,
                    document.Authorization,
                    document.Date,
                    document.AttachmentVideo,
                    document.AttachmentRecordedVideo,
                    document.RecordingName,
                    document.AttachmentLink,
                    document.EmailSubject,
                    document.IsDeleted,
                    document.EmailMessage,
                    document.CustomLink,
                    document.ReferenceNummber,
                    document.Certificate,
                    document.MergerdFiles,
                    document.IsShared,
                    document.whome,
                    document.SendingOption,
                    document.SenderId,
                    document.RequestTypeId,
                    document.RevisionDateTime,
                    document.DeclinedDateTime,
                    document.CreatedAt,
                    document.UpdatedAd,
                    document.MannualUploadedFile,
                    document.AttachmentVideoExpirationDate,
                    // Add video expiration warning
                    ExpirationWarning = expirationWarning,
                    // Include original related data
                    document.User,
                    document.Workspace,
                    document.Assignees,
                    document.Attachments,
                    document.DocumentSetting,
                    // Timezone-properly formatted file data with nested overlays
                    Files = sanitizedFiles,
                    // Formatted date fields respecting client timezone
                    CreatedAtFormatted = formattedCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat),
                    CreatedAtDateOnly = formattedCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat)),
                    CreatedAtTimeOnly = formattedCreatedAt.ToString(timeFormat),
                    UpdatedAtFormatted = formattedUpdatedAt?.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat),
                    UpdatedAtDateOnly = formattedUpdatedAt?.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat)),
                    UpdatedAtTimeOnly = formattedUpdatedAt?.ToString(timeFormat)
                };

                // The document-level Assignees, Attachments and DocumentSetting are returned as
                // entities, not projected, so all their loaded members are serialized.
                return new ResponseType { StatusCode = 200, Message = "Data found." ,Data = responseData};
            }
            catch (Exception ex)
            {
                // The exception is swallowed, and the client receives only a generic message.
                return new ResponseType { StatusCode = 500, Message = "An error occurred while processing the request." };
            }
        }

        /// <summary>
        /// Changes the entity graph in place and returns nothing. Callers read the rewritten fields
        /// from the same document object.
        /// </summary>
        private async Task FetchDocumentDataAsync(Document document, int UserId, string UserEmail)
        {
            // A ManualCompleted document only has its manual upload signed. It returns before the
            // file loop, so file paths and signature images keep their stored values.
            if (document.Status == e_signature_dotnet.Configurations.Enums.DocumentStatus.ManualCompleted)
            {
                document.MannualUploadedFile = await _googleStorage.GenerateSignedUrl(document.MannualUploadedFile, 30,false);
                return;
            }
            // A null or empty Files collection is skipped.
            if (document.Files != null && document.Files.Count > 0)
            {
                foreach (var file in document.Files)
                {
                    // The original and the signed content are each resolved through the upload
                    // service, and only the FilePath of each result is kept.
                    var response = await _uploadFileService.GetFile(file.FileContent);
                    var response1 = await _uploadFileService.GetFile(file.SignedFileContent);
                    file.FileContent = response.FilePath;
                    file.SignedFileContent = response1.FilePath;

                    foreach (var overlay in file.Overlays)
                    {
                        // Overlays with no assignee get the caller's email, but only in Draft,
                        // Cancelled, Declined, Expired and RevisionRequest. In other statuses,
                        // such as a sent document, the stored email is left as it is.
                        if (!overlay.AssigneeId.HasValue && (document.Status == e_signature_dotnet.Configurations.Enums.DocumentStatus.Draft
                                              || document.Status == e_signature_dotnet.Configurations.Enums.DocumentStatus.Cancelled
                                              || document.Status == e_signature_dotnet.Configurations.Enums.DocumentStatus.Declined
                                              || document.Status == e_signature_dotnet.Configurations.Enums.DocumentStatus.Expired
                                              || document.Status == e_signature_dotnet.Configurations.Enums.DocumentStatus.RevisionRequest))

                        {
                            overlay.Email = UserEmail;
                        }

                        if (overlay.Signature != null)
                        {
                            // Only overlays that have a loaded signature get a signed image URL;
                            // the rest are not touched.
                            overlay.Signature.Image = await _googleStorage.GenerateSignedUrl(overlay.Signature.Image, 30,false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Helper method for DocumentViewDto to fetch signed URLs from Google Cloud Storage
        /// </summary>
        private async Task FetchDocumentDataAsync(DTO.ViewDtos.DocumentViewDto document)
        {
            // Handles the view DTO with the same path rewriting. It has no ManualCompleted early
            // return and no email rewrite, so it runs the same way for every status.
            if (document.Files != null && document.Files.Count > 0)
            {
                foreach (var file in document.Files)
                {
                    var response = await _uploadFileService.GetFile(file.FileContent);
                    var response1 = await _uploadFileService.GetFile(file.SignedFileContent);
                    file.FileContent = response.FilePath;
                    file.SignedFileContent = response1.FilePath;

                    foreach (var overlay in file.Overlays)
                    {
                        if (overlay.Signature != null)
                        {
                            overlay.Signature.Image = await _googleStorage.GenerateSignedUrl(overlay.Signature.Image, 30,false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The id comes from the request body. CurrentUser and Ip are recorded on the activity row
        /// as given.
        /// </summary>
        public async Task<IActionResult> DeleteDocumentAsync([FromBody] int id,int CurrentUser, string Ip)
        {
             // Only documents not yet deleted are found, so a second delete of the same id returns
             // 404 rather than changing the deletion data again.
             var document=await _dbContext.Documents.Where(x => x.Id == id && x.IsDeleted == false).FirstOrDefaultAsync();
            if (document == null) {
                return NotFound(new { message = "No such document found"});
            }
            // This is a soft delete. The row stays, with a flag, who deleted it and a UTC time.
            document.IsDeleted = true;
            document.DeletedById = CurrentUser;
            document.DeletionDateTime = DateTime.UtcNow;
            // The Deleted activity links to the document through its id, so the log entry exists
            // alongside the soft-deleted row.
            var activities = new Activity
            {
                IpAddress = Ip,
                DocumentId = document.Id,
                Type = src.Configurations.Enums.ActivityType.Deleted,
                PerformBy = CurrentUser,
                CreatedAt = DateTime.UtcNow,
            };
            _dbContext.Activities.Add(activities);
            // One SaveChangesAsync writes the flag change and the activity together.
            await _dbContext.SaveChangesAsync();
            return Ok(new { message = "Document deleted successfully"});
        }

        /// <summary>
        /// Overwrites the text of one overlay and logs an InputText activity, all inside one
        /// transaction. It returns 404 for an unknown overlay, 403 when the access check fails, and
        /// 500 with the exception message on error.
        /// </summary>
        public async Task<ResponseType> UpsertOverlayText(int id, string text, string ipAddress, int documentId)
        {
            // The transaction covers the overlay update and the activity insert, so a failure
            // leaves neither one saved.
            using var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                var UserId = _jwtToken.ExtractUserId();

                var getOverlay = await _dbContext.Overlays
                    .Include(x => x.Assignee)
                    .FirstOrDefaultAsync(x => x.Id == id);

                // This early return and the 403 below leave without a commit. The using
                // declaration disposes the uncommitted transaction, which rolls it back.
                if (getOverlay == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Overlay not found."
                    };
                }
                // Access is checked through the overlay's file for the token user, not through the
                // documentId argument.
                if (!await HasFileAccessAsync(getOverlay.FileId, UserId))
                {
                    return new ResponseType { StatusCode = 403, Message = "Access denied." };
                }
                // The new text replaces the old one entirely, even when it is null or empty.
                getOverlay.OverlayText = text;
                getOverlay.IpAddress = ipAddress;
                getOverlay.UpdatedAd= DateTime.UtcNow;

                // The overlay is already tracked from the query, so Update just marks the whole
                // entity as modified.
                _dbContext.Overlays.Update(getOverlay);

                // The activity's DocumentId comes from the documentId parameter. It is not derived
                // from the overlay's file.
                var activities = new Activity
                {
                    PerformBy = UserId,
                    Type = src.Configurations.Enums.ActivityType.InputText,
                    IpAddress = ipAddress,
                    TextInput=text,
                    DocumentId= documentId
                };

                _dbContext.Activities.Add(activities);

                // Nothing becomes final until CommitAsync succeeds; if the save throws, the catch
                // block rolls back.
                await _dbContext.SaveChangesAsync();
                await transaction.CommitAsync();

                // Returns the tracked overlay, with Assignee loaded, and the new text already set.
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Overlay updated successfully.",
                    Data = getOverlay
                };

            }
            catch (Exception ex)
            {
                // Rolls back anything written before the exception. The client sees the raw
                // exception message in the 500 response.
                await transaction.RollbackAsync();
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }
        }
    }
}
