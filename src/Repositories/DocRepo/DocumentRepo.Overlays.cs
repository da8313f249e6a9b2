/*
 * Builds the full view of one document for the caller. It first resolves the caller's selected
 * workspace from the token's user id. It then loads the document with its assignees, settings and
 * attachments, and then its files with their file links and overlays, and returns them together
 * with the workspace's title and organization. Every stored media path it returns is swapped for a
 * signed storage URL: the videos, the organization logo, the file contents and the signature
 * images. Timestamps of the document, files and overlays are converted to the user's time zone and
 * rendered as strings in the user's date and time formats. Each failed lookup returns its own
 * status code and message, and any exception ends in a generic 500 response.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.Utils;
using e_signature_dotnet.src.DTO.ViewDtos;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.Overlay;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using MimeKit;

namespace e_signature_dotnet.Repositories.DocRepo
{
    public partial class DocumentRepo : IDocumentRepo
    {
        /// <summary>
        /// On success, Data holds an anonymous document object and the workspace DTO, and the id is
        /// matched only within the caller's selected workspace. The checks run in a fixed order:
        /// selected workspace, user, document, files, then workspace record. The first check that
        /// fails decides the status code, so a caller with no selected workspace gets 409 even if
        /// the user record is also missing.
        /// </summary>
        public async Task<ResponseType> GetDocumentOverlays(int id)
        {
            try
            {
                // [0] fetch userid from token
                var userId = _jwtToken.ExtractUserId();
                // [1] find current workspace
                var userWorkspace = await _dbContext.UserWorkspaces.FirstOrDefaultAsync(uw => uw.UserId == userId && uw.IsSelected);
                // Without a selected workspace there is no scope for the document lookup, so the
                // method stops with 409 before the user or document is read.
                if (userWorkspace == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "No active workspace found. Please activate one of your workspaces.",
                    };
                }

                // [2]fetching user
                var currentUser = await _dbContext.Users.FindAsync(userId);
                // FindAsync looks the user up by primary key with the id from the token. The user
                // object is not used afterwards, so this step only turns a token whose user no
                // longer exists into a 401.
                if (currentUser == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 401,
                        Message = "No authenticated user found against the provided token.",
                    };
                }
                // This id scopes both the document query and the later workspace load, so an
                // existing document from another workspace gives the same 404 as an unknown id.
                // IgnoreQueryFilters turns off any global EF Core query filters on Documents,
                // leaving id and workspace as the only conditions, and AsNoTracking keeps the
                // loaded entities out of change tracking.
                int workspaceId = userWorkspace.WorkspaceId;

                // [3] getting document
                var currentDocument = await _dbContext.Documents.IgnoreQueryFilters().AsNoTracking()
                    .Where(d => d.Id == id && d.WorkspaceId == workspaceId)
                    .Include(d => d.DocumentSetting)
                    .Include(d => d.Attachments)
                    .Include(d => d.Assignees)
                    .ThenInclude(a => a.Overlays)
                    .ThenInclude(o => o.Signature)
                    .Select(d => new
                    {
                        d.Id,
                        Assignees = d.Assignees.OrderBy(a => a.Indexing).ToList(),
                        d.AttachmentLink,
                        d.Certificate,
                        d.CreatedAt,
                        d.CustomLink,
                        d.Date,
                        d.DeclinedDateTime,
                        d.EmailMessage,
                        d.EmailSubject,
                        d.IsDeleted,
                        d.IsShared,
                        d.ReferenceNummber,
                        d.RequestTypeId,
                        d.RevisionDateTime,
                        d.SenderId,
                        d.SendingOption,
                        d.Status,
                        d.Title,
                        d.Type,
                        d.UpdatedAd,
                        d.whome,
                        d.AttachmentVideo,
                        d.AttachmentRecordedVideo,
                        d.RecordingName,
                        d.DocumentSetting,
                        d.Attachments

                    })
                    .FirstOrDefaultAsync();
                // The projection keeps assignees sorted by Indexing. The result is null when no
                // document matches both id and workspace, which gives 404.
                if (currentDocument == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such document found with the provided document id.",
                    };
                }
                // Files come from a second query by document id, ordered by Index so the response
                // lists them in that order. Unlike the document query, this one keeps any global
                // query filters on Files. The Overlays collection is loaded whole, and deleted
                // overlays are removed only later, in memory.
                var query = await _dbContext.Files.AsNoTracking()
                                    .Include(query => query.FileLinks)
                                    .Where(query => query.DocumentId == currentDocument.Id)
                                    .Include(query => query.Overlays)
                                    .ThenInclude(o => o.Signature)
                                    .OrderBy(file => file.Index)
                                    .Select(query => new
                                    {
                                        query.Id,
                                        query.Title,
                                        query.Size,
                                        query.FileContent,
                                        query.SignedFileContent,
                                        query.Index,
                                        query.DocumentId,
                                        query.CreatedAt,
                                        query.UpdatedAd,
                                        query.FileLinks,
                                        query.Overlays
                                    })
                                    .ToListAsync();
                // A document that exists but has no files left after filtering is reported as 404
                // rather than returned with an empty file list.
                if (query.Count == 0)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "There is no such attached file with the document.",
                    };
                }
                // The workspace is loaded with its Organization because the organization name and
                // logo are copied into the response. A missing workspace row gives 404 even though
                // a selected UserWorkspace points at it.
                var workspace = await _dbContext.Workspaces
                    .Include(query => query.Organization)
                    .Where(query => query.Id == workspaceId)
                    .FirstOrDefaultAsync();
                if (workspace == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "There is no such workspace on the server.",
                    };
                }
                // The DTO is filled by hand, and OrganizationLogo holds the stored path only until
                // it is replaced by a signed URL a few lines below.
                DocumentWorkspaceDto documentWorkspaceDto = new DocumentWorkspaceDto();
                documentWorkspaceDto.Id = workspace.Id;
                documentWorkspaceDto.Title = workspace.Title;
                documentWorkspaceDto.OrganizationName = workspace.Organization.Name;
                documentWorkspaceDto.OrganizationLogo = workspace.Organization.Logo;
                // These start empty so that a missing path reaches the client as an empty string
                // rather than as null or as the raw storage path.
                string attachmentVideoSign = "", recordedVideoSign = "",organizationLogoSign="";
                if (!string.IsNullOrEmpty(currentDocument.AttachmentVideo))
                {
                    // Each stored path is turned into a signed URL, with the same argument 30 used
                    // for every signing call in this method.
                    attachmentVideoSign = await _googleStorage.GenerateSignedUrl(currentDocument.AttachmentVideo, 30);
                }
                if (!string.IsNullOrEmpty(currentDocument.AttachmentRecordedVideo)) {
                    recordedVideoSign = await _googleStorage.GenerateSignedUrl(currentDocument.AttachmentRecordedVideo, 30);
                }
                if (!string.IsNullOrEmpty(documentWorkspaceDto.OrganizationLogo))
                {
                    organizationLogoSign = await _googleStorage.GenerateSignedUrl(documentWorkspaceDto.OrganizationLogo, 30);
                }
                // The logo is overwritten even when no path was stored, leaving an empty string in
                // that case.
                documentWorkspaceDto.OrganizationLogo = organizationLogoSign;
                // The view DTO copies the projected fields one to one, except the two video
                // fields, which take the signed URLs in place of the stored paths. Files is filled
                // in after the loop.
                var documentViewDto = new DocumentViewDto
                {
                    Id = currentDocument.Id,
                    Assignees = currentDocument.Assignees,
                    AttachmentLink = currentDocument.AttachmentLink,
                    Certificate = currentDocument.Certificate,
                    CreatedAt = currentDocument.CreatedAt,
                    CustomLink = currentDocument.CustomLink,
                    Date = currentDocument.Date,
                    DeclinedDateTime = currentDocument.DeclinedDateTime,
                    EmailMessage = currentDocument.EmailMessage,
                    EmailSubject = currentDocument.EmailSubject,
                    IsDeleted = currentDocument.IsDeleted,
                    IsShared = currentDocument.IsShared,
                    ReferenceNummber = currentDocument.ReferenceNummber,
                    RequestTypeId = currentDocument.RequestTypeId,
                    RevisionDateTime = currentDocument.RevisionDateTime,
                    SenderId = currentDocument.SenderId,
                    SendingOption = currentDocument.SendingOption,
                    Status = currentDocument.Status,
                    Title = currentDocument.Title,
                    Type = currentDocument.Type,
                    UpdatedAd = currentDocument.UpdatedAd,
                    whome = currentDocument.whome,
                    AttachmentVideo = attachmentVideoSign,
                    AttachmentRecordedVideo = recordedVideoSign,
                    RecordingName = currentDocument.RecordingName,
                    DocumentSetting = currentDocument.DocumentSetting,
                    Attachments = currentDocument.Attachments,
                };
                List<FileViewDto> filesVM = new List<FileViewDto>();
                // Storage calls are awaited one at a time: each file costs up to two calls, and
                // each non-deleted overlay with a signature costs one more. For example, two files
                // that both have original and signed content, with three signed overlays between
                // them, make 2×2 + 3 = 7 calls, on top of up to three for the videos and logo.
                foreach (var file in query)
                {
                    string fileUrl="", signedFileUrl="";
                    if (!string.IsNullOrEmpty(file.FileContent))
                    {
                        fileUrl = await _googleStorage.GenerateSignedUrl(file.FileContent, 30);
                    }
                    if (!string.IsNullOrEmpty(file.SignedFileContent))
                    {
                        signedFileUrl = await _googleStorage.GenerateSignedUrl(file.SignedFileContent, 30);
                    }
                    // FileContent and SignedFileContent hold signed URLs, or empty strings when no
                    // path is stored, never the stored paths. The source field UpdatedAd is mapped
                    // to UpdatedAt here.
                    var fileViewDto = new FileViewDto
                    {
                        Id = file.Id,
                        Title = file.Title,
                        Size = file.Size,
                        FileContent = fileUrl,
                        SignedFileContent = signedFileUrl,
                        Index = file.Index,
                        DocumentId = file.DocumentId,
                        CreatedAt = file.CreatedAt,
                        UpdatedAt = file.UpdatedAd,
                        FileLinks = file.FileLinks,
                    };
                    // Soft-deleted overlays are filtered here in memory from the loaded
                    // collection, and if Overlays is null the whole chain yields null. Each
                    // signature is copied into a new ViewSignatureDto, so the image change below
                    // is made on the DTO and not on the loaded entity.
                    var viewOverlayDto = file.Overlays?.Where(query => query.IsDeleted == false)
                               .Select(query => new ViewOverlayDto
                               {
                                   Id = query.Id,
                                   PositionX = query.PositionX,
                                   IsRequired = query.IsRequired,
                                   IsMultilines = query.IsMultilines,
                                   PositionY = query.PositionY,
                                   Height = query.Height,
                                   Width = query.Width,
                                   PageNo = query.PageNo,
                                   OverlayType = query.OverlayType,
                                   TextDescription = query.TextDescription,
                                   IsChecked = query.IsChecked,
                                   OverlayDate = query.OverlayDate,
                                   OverlayText = query.OverlayText,
                                   IpAddress = query.IpAddress,
                                   Email = query.Email,
                                   Label = query.Label,
                                   Signature = query.Signature != null ? new ViewSignatureDto
                                   {
                                       Id = query.Signature.Id,
                                       Image = query.Signature.Image,
                                       UserId = query.Signature.UserId,
                                       User = query.Signature.User,
                                       IsDeleted = query.Signature.IsDeleted,
                                       CreatedAt = query.Signature.CreatedAt,
                                       UpdatedAt = query.Signature.UpdatedAt,
                                       
                                   } : null,
                                   SignatureId = query.SignatureId,
                                   AssigneeId = query.AssigneeId,
                                   UserId=query.userId,
                                   FileId=query.FileId,
                                   CreatedAt=query.CreatedAt,
                                   UpdatedAd=query.UpdatedAd
                               })
                               .ToList();
                    // When the file had no overlays loaded, or the filter left none, Overlays is
                    // not assigned and keeps FileViewDto's default. The later projection uses ?.,
                    // so a null there reaches the response as a null list.
                    if (viewOverlayDto != null && viewOverlayDto.Count>0) {
                        foreach (var dto in viewOverlayDto)
                        {
                            if (dto.Signature != null)
                            {
                                var signature = dto.Signature;
                                // Only overlays with a signature get a signed image URL, and the
                                // stored image path is replaced in place on the signature DTO
                                // inside the list.
                                signature.Image = await _googleStorage.GenerateSignedUrl(dto.Signature.Image, 30);
                            }
                        }
                        fileViewDto.Overlays = viewOverlayDto;
                    }
                    filesVM.Add(fileViewDto);
                }
                // Files are attached only after every file is processed, in Index order. When the
                // helper returns null for a preference, the defaults below apply. The date pattern
                // is passed through ConvertToDotNetDateFormat, while the time pattern h:mm tt is
                // used as a .NET format directly, which renders 15:05 as 3:05 PM in an English
                // culture.
                documentViewDto.Files = filesVM;
                // getting current user timezone and dateformat preferences
                string userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles", 
                    userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY", 
                    userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";
                // current user time
                var currentUserCreatedAd = _timezoneHelper.ConvertToLocalTime(documentViewDto.CreatedAt, userTimezone);
                // The document's UpdatedAd is nullable, so it is converted only when set. A null
                // here becomes null for all three updated strings in the response, while CreatedAt
                // is always converted.
                var currentUserUpdatedAd = documentViewDto.UpdatedAd.HasValue? _timezoneHelper.ConvertToLocalTime(documentViewDto.UpdatedAd.Value, userTimezone): (DateTime?)null;
                // The files are reshaped again so that each file and each overlay carries its
                // formatted dates. For each timestamp the local time is computed and rendered
                // three ways: date and time, date only, and time only. IsRequired and
                // IsMultilines, which are on the overlay DTO, are not copied into this shape and
                // so do not reach the response. File and overlay UpdatedAd values are converted
                // directly, the same way as the document's CreatedAt.
                var files = filesVM.Select(f => new
                {
                    f.Id,
                    f.Title,
                    f.Size,
                    f.FileContent,
                    f.SignedFileContent,
                    f.Index,
                    f.DocumentId,
                    Overlays = f.Overlays?.Select(o => new
                    {
                        o.Id,
                        o.PositionX,
                        o.PositionY,
                        o.Height,
                        o.Width,
                        o.PageNo,
                        o.OverlayType,
                        o.TextDescription,
                        o.IsChecked,
                        o.OverlayDate,
                        o.OverlayText,
                        o.IpAddress,
                        o.Email,
                        o.Label,
                        o.SignatureId,
                        Signature = (object)o.Signature,
                        o.AssigneeId,
                        o.UserId,
                        o.FileId,
                        o.CreatedAt,
                        createdAd = _timezoneHelper.ConvertToLocalTime(o.CreatedAt, userTimezone).ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                        createdAdDate = _timezoneHelper.ConvertToLocalTime(o.CreatedAt, userTimezone).ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                        createdAdTime = _timezoneHelper.ConvertToLocalTime(o.CreatedAt, userTimezone).ToString(userTimeFormat),
                        updatedAd = _timezoneHelper.ConvertToLocalTime(o.UpdatedAd, userTimezone).ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                        updatedAdDate = _timezoneHelper.ConvertToLocalTime(o.UpdatedAd, userTimezone).ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                        updatedAdTime = _timezoneHelper.ConvertToLocalTime(o.UpdatedAd, userTimezone).ToString(userTimeFormat)
                    }).ToList(),
                    f.CreatedAt,
                    f.UpdatedAt,
                    f.FileLinks,
                    createdAd = _timezoneHelper.ConvertToLocalTime(f.CreatedAt, userTimezone).ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                    createdAdDate = _timezoneHelper.ConvertToLocalTime(f.CreatedAt, userTimezone).ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                    createdAdTime = _timezoneHelper.ConvertToLocalTime(f.CreatedAt, userTimezone).ToString(userTimeFormat),
                    updatedAd = _timezoneHelper.ConvertToLocalTime(f.UpdatedAt, userTimezone).ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                    updatedAdDate = _timezoneHelper.ConvertToLocalTime(f.UpdatedAt, userTimezone).ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                    updatedAdTime = _timezoneHelper.ConvertToLocalTime(f.UpdatedAt, userTimezone).ToString(userTimeFormat)
                }).ToList();
                // The response wraps an anonymous document object, rebuilt so it can carry the
                // formatted files and date strings, together with the workspace DTO. The JSON
                // shape is defined here, so any client that reads these names depends on them.
                // The raw UpdatedAd of the document and of each overlay is left out: in camelCase
                // JSON it would take the name of the formatted "updatedAd".
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Document overlays fetched successfully!",
                    Data = new
                    {
                        documentViewDto = new
                        {
                            documentViewDto.Id,
                            documentViewDto.Assignees,
                            documentViewDto.AttachmentLink,
                            documentViewDto.Certificate,
                            documentViewDto.CreatedAt,
                            documentViewDto.CustomLink,
                            documentViewDto.Date,
                            documentViewDto.DeclinedDateTime,
                            documentViewDto.EmailMessage,
                            documentViewDto.EmailSubject,
                            documentViewDto.IsDeleted,
                            documentViewDto.IsShared,
                            documentViewDto.ReferenceNummber,
                            documentViewDto.RequestTypeId,
                            documentViewDto.RevisionDateTime,
                            documentViewDto.SenderId,
                            documentViewDto.SendingOption,
                            documentViewDto.Status,
                            documentViewDto.Title,
                            documentViewDto.Type,
                            documentViewDto.whome,
                            documentViewDto.AttachmentVideo,
                            documentViewDto.AttachmentRecordedVideo,
                            documentViewDto.RecordingName,
                            documentViewDto.DocumentSetting,
                            documentViewDto.Attachments,
                            Files = files,
                            createdAd = currentUserCreatedAd.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                            createdAdDate = currentUserCreatedAd.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                            createdAdTime = currentUserCreatedAd.ToString(userTimeFormat),
                            updatedAd = currentUserUpdatedAd.HasValue ? currentUserUpdatedAd.Value.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat) : (string?)null,
                            updatedAdDate = currentUserUpdatedAd.HasValue ? currentUserUpdatedAd.Value.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)) : (string?)null,
                            updatedAdTime = currentUserUpdatedAd.HasValue ? currentUserUpdatedAd.Value.ToString(userTimeFormat) : (string?)null,
                        },
                        documentWorkspaceDto
                    }
                };

            }
            catch (Exception)
            {
                // Any exception raised inside the try becomes this generic 500 without the
                // exception details. That includes failures from the queries, the storage signing
                // or the date formatting, and a workspace whose Organization is null.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = "An error occurred while processing the request.",
                };
            }
        }
    }
}
