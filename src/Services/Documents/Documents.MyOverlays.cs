/*
 * Returns one document from the caller's selected workspace, shaped for the caller's own signing
 * view. GetMyDocumentOverlaysById reads the user from the JWT and finds the workspace marked as
 * selected. It then projects the document with its files in Index order, keeping only the overlays
 * whose Email matches the caller's. Video and organization logo paths are replaced with signed
 * storage URLs, and the DTO is passed to FetchDocumentDataAsync. Creation and update timestamps
 * are converted to the helper's timezone and rendered as combined, date-only and time-only
 * strings. Failures become 409, 404 or 500 codes inside ResponseType rather than thrown
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using e_signature_dotnet.Configurations;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.ViewDtos;
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.src.DTO.Documents;


namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        /// <summary>
        /// The result is always a ResponseType: the catch below turns every exception into one.
        /// StatusCode and Message describe the outcome. Data is set only on the 200 path, as an
        /// anonymous object holding Document and Workspace.
        /// </summary>
        public async Task<ResponseType> GetMyDocumentOverlaysById(int id)
        {
            // Everything is inside one try. Any database, storage, helper or formatting exception,
            // including one raised while the projection query runs, leads to the generic 500
            // response.
            try
            {
                // Step 1: Get User ID and User Data
                var userId = _jwtToken.ExtractUserId();
                
                // Takes the first UserWorkspaces row for this user with IsSelected set. No
                // ordering is given, so if several rows are flagged, the database decides which
                // one comes back.
                var workspaceId = await _dbContext.UserWorkspaces
                  .FirstOrDefaultAsync(uw => uw.UserId == userId && uw.IsSelected == true);

                // Without a selected workspace the method stops before querying Documents. No
                // document can be returned then, because the query below filters on that
                // workspace.
                if (workspaceId == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "No active workspace found. Please activate one of your workspaces."
                };
                    // 409 Conflict
                }
                // Loaded by primary key to supply Email, which both overlay filters in the query
                // compare against. The user object itself is not returned.
                var currentUser = await _dbContext.Users.FindAsync(userId);
                // The query matches on both the selected workspace and the id, so an id from
                // another workspace finds nothing and leads to 404. Select builds the DTOs inside
                // the query. Files are ordered by Index, and each file keeps only overlays whose
                // Email equals the caller's. A Signature is mapped only when the overlay has one,
                // otherwise it is null. Workspace carries only Id, Title and the organization's
                // Logo path. FirstOrDefaultAsync yields at most one document.
                int workspaceIdInUser = workspaceId.WorkspaceId;

                // Step 2: Fetch Document and Related Data
                  var document = await _dbContext.Documents
                    .Where(d => d.WorkspaceId == workspaceIdInUser && d.Id == id)
                    .Include(d => d.Workspace)
                    .ThenInclude(d => d.Organization)
                    .Include(d => d.Files)
                    .ThenInclude(f => f.Overlays.Where(o => o.Email == currentUser.Email))
                    .ThenInclude(o => o.Signature)
                    .Include(d => d.DocumentSetting)
                    .Select(d => new
                    {
                        Document = new DocumentViewDto
                        {
                            Assignees = d.Assignees,
                            AttachmentLink = d.AttachmentLink,
                            Attachments = d.Attachments,
                            Certificate = d.Certificate,
                            CreatedAt = d.CreatedAt,
                            CustomLink = d.CustomLink,
                            Date = d.Date,
                            DeclinedDateTime = d.DeclinedDateTime,
                            documentHistories = d.documentHistories,
                            EmailMessage = d.EmailMessage,
                            EmailSubject = d.EmailSubject,
                            Group = d.Group,
                            Id = d.Id,
                            IsDeleted = d.IsDeleted,
                            IsShared = d.IsShared,
                            ReferenceNummber = d.ReferenceNummber,
                            RequestType = d.RequestType,
                            RequestTypeId = d.RequestTypeId,
                            RevisionDateTime = d.RevisionDateTime,
                            SenderId = d.SenderId,
                            SendingOption = d.SendingOption,
                            Status = d.Status,
                            Title = d.Title,
                            Type = d.Type,
                            UpdatedAd = d.UpdatedAd,
                            User = d.User,
                            whome = d.whome,
                            Files = d.Files.OrderBy(f => f.Index).Select(file => new FileViewDto
                            {
                                Id = file.Id,
                                Title = file.Title,
                                Size = file.Size,
                                FileContent = file.FileContent,
                                SignedFileContent = file.SignedFileContent,
                                Index = file.Index,
                                DocumentId = file.DocumentId,
                                Overlays = file.Overlays
                                    .Where(x => x.Email == currentUser.Email)
                                    .Select(overlay => new ViewOverlayDto
                                    {
                                        Id = overlay.Id,
                                        PositionX = overlay.PositionX,
                                        IsRequired = overlay.IsRequired,
                                        IsMultilines = overlay.IsMultilines,
                                        PositionY = overlay.PositionY,
                                        Height = overlay.Height,
                                        Width = overlay.Width,
                                        PageNo = overlay.PageNo,
                                        OverlayType = overlay.OverlayType,
                                        TextDescription = overlay.TextDescription,
                                        IsChecked = overlay.IsChecked,
                                        OverlayDate = overlay.OverlayDate,
                                        OverlayText = overlay.OverlayText,
                                        IpAddress = overlay.IpAddress,
                                        Email = overlay.Email,
                                        Label = overlay.Label,
                                        SignatureId = overlay.SignatureId,
                                        Signature = overlay.Signature != null ? new ViewSignatureDto
                                        {
                                            Id = overlay.Signature.Id,
                                            Image = overlay.Signature.Image,
                                            UserId = overlay.Signature.UserId,
                                            User = overlay.Signature.User,
                                            IsDeleted = overlay.Signature.IsDeleted,
                                            CreatedAt = overlay.Signature.CreatedAt,
                                            UpdatedAt = overlay.Signature.UpdatedAt
                                        } : null,
                                        AssigneeId = overlay.AssigneeId,
                                        UserId = overlay.userId,
                                        FileId = overlay.FileId,
                                        CreatedAt = overlay.CreatedAt,
                                        UpdatedAd = overlay.UpdatedAd
            }).ToList(),
                                CreatedAt = file.CreatedAt,
                                UpdatedAt = file.UpdatedAd
        }).ToList(),
                    AttachmentVideo = d.AttachmentVideo,
        },
        Workspace = new DocumentWorkspaceDto
        {
            Id = d.Workspace.Id,
            Title = d.Workspace.Title,
            OrganizationLogo = d.Workspace.Organization.Logo
        }
    })
                .FirstOrDefaultAsync();
                // Reached both when the id does not exist and when it exists only in a workspace
                // other than the selected one. The response does not distinguish these two cases.
                if (document == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Data not found."
                    };
                }

                // A null or empty path becomes null, so GenerateSignedUrl is called only with a
                // non-empty path. Otherwise the stored path on the DTO is overwritten by the
                // returned signed URL, and that URL is what the response carries.
                document.Document.AttachmentVideo = document.Document.AttachmentVideo != null && document.Document.AttachmentVideo != ""
                    ? await _googleStorage.GenerateSignedUrl(document.Document.AttachmentVideo, 30, false)
                    : null;

                // Only a null logo is skipped here. Unlike the video check above, an empty string
                // is still passed to GenerateSignedUrl. The signed URL replaces the path on the
                // Workspace DTO returned as-is in the response.
                if (document.Workspace.OrganizationLogo != null)
                {
                    document.Workspace.OrganizationLogo = await _googleStorage.GenerateSignedUrl(document.Workspace.OrganizationLogo, 30, false);

                }

                // Awaited before building the response, which reads DTO members the projection
                // never sets: Slug, Authorization, AttachmentRecordedVideo, RecordingName,
                // MergedFiles, MannualUploadedFile, AttachmentVideoExpirationDate and
                // DocumentSetting. Whatever they hold after this call is what the client receives.
                await  FetchDocumentDataAsync(document.Document);
                // Each helper setting falls back on its own when it returns null. A configured
                // timezone can therefore combine with the default date and time formats, and the
                // other way round.
                string timezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                // Every use of dateFormat below goes through ConvertToDotNetDateFormat before
                // reaching ToString, whether the value is this default or one from the helper.
                string dateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                // Passed to DateTime.ToString as-is. With this default, a local time of 14:05
                // renders as "2:05" followed by the current culture's PM designator, for example
                // "2:05 PM".
                string timeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                // Converted once and reused for the three CreatedAt strings. The response also
                // carries the unconverted CreatedAt next to them.
                var formattedCreatedAt = _timezoneHelper.ConvertToLocalTime(document.Document.CreatedAt, timezone);
                // A null UpdatedAd stays null instead of being converted. All three UpdatedAt
                // formatted fields in the response then become null rather than strings.
                var formattedUpdatedAd = document.Document.UpdatedAd.HasValue ? _timezoneHelper.ConvertToLocalTime((DateTime)document.Document.UpdatedAd, timezone) : (DateTime?)null;

                // Build final response
                var filesWithOverlays = new List<object>();
                // A document with no files, or a null Files list, produces an empty Files list in
                // the response, not null.
                if (document.Document.Files != null && document.Document.Files.Any())
                {
                    // Files already come back in Index order from the query, and appending keeps
                    // that order in the output list.
                    foreach (var file in document.Document.Files)
                    {
                        // Each file's created and updated times are converted once. They feed the
                        // six formatted strings on that file's entry, next to the raw CreatedAt
                        // and UpdatedAt values.
                        var formatedCreatedat1 = _timezoneHelper.ConvertToLocalTime(file.CreatedAt, timezone);
                        var formatedUpdatedat2 = _timezoneHelper.ConvertToLocalTime(file.UpdatedAt, timezone);

                        // Stays an empty list, not null, when a file has none of the caller's
                        // overlays. Each file entry always carries an Overlays list.
                        var overlaysWithDateFormatted = new List<object>();
                        if (file.Overlays != null && file.Overlays.Any())
                        {
                            // Only the caller's overlays appear here, because of the Email filter
                            // in the query. Each one gets its own local-time conversion.
                            foreach (var overlay in file.Overlays)
                            {
                                // Only CreatedAt and UpdatedAd are converted and formatted for the
                                // overlay. OverlayDate is copied into the output unchanged.
                                var formatedCreatedat3 = _timezoneHelper.ConvertToLocalTime(overlay.CreatedAt, timezone);
                                var formatedUpdatedat4 = _timezoneHelper.ConvertToLocalTime(overlay.UpdatedAd, timezone);

                                // Signature should be an object or null
                                object signatureWithDateFormatted = null;
                                // A null Signature leaves signature as null in the overlay entry.
                                // Otherwise the signature's own timestamps are converted with the
                                // same timezone as the rest of the response.
                                if (overlay.Signature != null)
                                {
                                    var Sigatueformatedcreated = _timezoneHelper.ConvertToLocalTime(overlay.Signature.CreatedAt, timezone);
                                    var Sigatueformatedupdate = _timezoneHelper.ConvertToLocalTime(overlay.Signature.UpdatedAt, timezone);

                                    // Anonymous object holding the signature fields, the raw
                                    // timestamps, and six formatted strings. The combined pattern
                                    // is the converted date pattern, a space and timeFormat joined
                                    // into one format string. With default settings that means the
                                    // converted "MMM DD, YYYY" followed by " h:mm tt".
                                    signatureWithDateFormatted = new
                                    {
                                        id = overlay.Signature.Id,
                                        image = overlay.Signature.Image,
                                        userId = overlay.Signature.UserId,
                                        user = overlay.Signature.User,
                                        isDeleted = overlay.Signature.IsDeleted,
                                        createdAt = overlay.Signature.CreatedAt,
                                        updatedAt = overlay.Signature.UpdatedAt,

                                        // Create and Update - Full Date+Time
                                        createdAtDateFormatted = $"{Sigatueformatedcreated.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat)}",
                                        createdAtOnlyDateFormatted = $"{Sigatueformatedcreated.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat))}",
                                        createdAtOnlyTimeFormatted = $"{Sigatueformatedcreated.ToString(timeFormat)}",
                                        updateAtDateFormatted = $"{Sigatueformatedupdate.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat)}",
                                        updateAtOnlyDateFormatted = $"{Sigatueformatedupdate.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat))}",
                                        updateAtOnlyTimeFormatted = $"{Sigatueformatedupdate.ToString(timeFormat)}"

                                    };
                                }

                                // Each overlay entry lists the overlay fields named here plus six
                                // formatted strings, with signature set to the object built above
                                // or null. The update strings are built from formatedUpdatedat4,
                                // the converted UpdatedAd.
                                overlaysWithDateFormatted.Add(new
                                {
                                    id = overlay.Id,
                                    positionX = overlay.PositionX,
                                    positionY = overlay.PositionY,
                                    height = overlay.Height,
                                    width = overlay.Width,
                                    pageNo = overlay.PageNo,
                                    overlayType = overlay.OverlayType,
                                    textDescription = overlay.TextDescription,
                                    isChecked = overlay.IsChecked,
                                    overlayDate = overlay.OverlayDate,
                                    overlayText = overlay.OverlayText,
                                    ipAddress = overlay.IpAddress,
                                    email = overlay.Email,
                                    label = overlay.Label,
                                    signatureId = overlay.SignatureId,
                                    signature = signatureWithDateFormatted,
                                    assigneeId = overlay.AssigneeId,
                                    userId = overlay.UserId,
                                    fileId = overlay.FileId,
                                    createdAt = overlay.CreatedAt,
                                    updatedAd = overlay.UpdatedAd,
                                    createdAtDateFormatted = $"{formatedCreatedat3.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat)}",
                                    createdAtOnlyDateFormatted = $"{formatedCreatedat3.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat))}",
                                    createdAtOnlyTimeFormatted = $"{formatedCreatedat3.ToString(timeFormat)}",
                                    UpdateAtDateFormatted = $"{formatedUpdatedat4.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat)}",
                                    UpdateAtOnlyDateFormatted = $"{formatedUpdatedat4.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat))}",
                                    UpdateAtOnlyTimeFormatted = $"{formatedUpdatedat4.ToString(timeFormat)}"

                                });
                            }
                        }

                        // The file entry repeats the DTO fields but swaps Overlays for the
                        // formatted list. FileContent and SignedFileContent are passed through
                        // exactly as the query returned them. The six strings use the combined,
                        // date-only and time-only patterns, the same way as at document level.
                        filesWithOverlays.Add(new
                        {
                            Id = file.Id,
                            Title = file.Title,
                            Size = file.Size,
                            FileContent = file.FileContent,
                            SignedFileContent = file.SignedFileContent,
                            Index = file.Index,
                            DocumentId = file.DocumentId,
                            Overlays = overlaysWithDateFormatted,
                            CreatedAt = file.CreatedAt,
                            UpdatedAt = file.UpdatedAt,
                            CreatedAtDateFormatted = $"{formatedCreatedat1.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat)}",
                            CreatedAtOnlyDateFormatted = $"{formatedCreatedat1.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat))}",
                            CreatedAtOnlyTimeFormatted = $"{formatedCreatedat1.ToString(timeFormat)}",
                            UpdateAtDateFormatted = $"{formatedUpdatedat2.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat)}",
                            UpdateAtOnlyDateFormatted = $"{formatedUpdatedat2.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat))}",
                            UpdateAtOnlyTimeFormatted = $"{formatedUpdatedat2.ToString(timeFormat)}"
                        });
                    }
                }

                // Document is rebuilt as an anonymous object so it can hold the formatted Files
                // list and the document-level date strings. AttachmentVideo already holds the
                // signed URL or null. Workspace goes out with its logo already replaced by a
                // signed URL.
                var responseType = new ResponseType
                {
                    StatusCode = 200,
                    Message = "Data found.",
                    Data = new {
                        Document = new
                        {
                            document.Document.Id,
                            document.Document.Title,
                            document.Document.Slug,
                            document.Document.Type,
                            document.Document.Status,
                            document.Document.Authorization,
                            document.Document.Date,
                            document.Document.AttachmentVideo,
                            AttachmentRecordedVideo = document.Document.AttachmentRecordedVideo,
                            RecordingName = document.Document.RecordingName,
                            document.Document.AttachmentLink,
                            document.Document.EmailSubject,
                            document.Document.IsDeleted,
                            document.Document.EmailMessage,
                            document.Document.CustomLink,
                            document.Document.ReferenceNummber,
                            document.Document.Certificate,
                            document.Document.MergedFiles,
                            document.Document.IsShared,
                            document.Document.whome,
                            document.Document.SendingOption,
                            document.Document.SenderId,
                            document.Document.RequestTypeId,
                            document.Document.RevisionDateTime,
                            document.Document.DeclinedDateTime,
                            document.Document.CreatedAt,
                            document.Document.UpdatedAd,
                            document.Document.MannualUploadedFile,
                            document.Document.AttachmentVideoExpirationDate,
                            document.Document.User,
                            document.Document.Assignees,
                            document.Document.Attachments,
                            DocumentSetting = document.Document.DocumentSetting,
                            document.Document.Group,
                            document.Document.RequestType,
                            document.Document.documentHistories,
                            Files = filesWithOverlays,
                            CreatedAtDateFormatted = $"{formattedCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat)}",
                            CreatedAtOnlyDateFormatted = $"{formattedCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat))}",
                            CreatedAtOnlyTimeFormatted = $"{formattedCreatedAt.ToString(timeFormat)}",
                            UpdatedAtDateFormatted = formattedUpdatedAd.HasValue ? $"{formattedUpdatedAd.Value.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat) + " " + timeFormat)}" : null,
                            UpdatedAtOnlyDateFormatted = formattedUpdatedAd.HasValue ? $"{formattedUpdatedAd.Value.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat))}" : null,
                            UpdatedAtOnlyTimeFormatted = formattedUpdatedAd.HasValue ? $"{formattedUpdatedAd.Value.ToString(timeFormat)}" : null

                        },
                        Workspace = document.Workspace,
                        
                    }
                };

                // The only successful return. Data holds both Document and Workspace.
                return responseType;
            }
            catch (Exception e)
            {
                // Any exception from the steps above ends here. The response carries only the
                // generic message: no exception detail, and Data is left unset.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = "An error occurred while processing the request."
                };
            }

        }
    }
}
