using AutoMapper;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Services.RequestTypes;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.EmailSender.Builder;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.FirebaseNotification;
using e_signature_dotnet.Utils.NatsClient;
using e_signature_dotnet.Utils.ResponseBuilder;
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
        public async Task<ResponseType> GetDocumentsIdAsync(int id)
        {
            try
            {
                var UserId = _jwtToken.ExtractUserId();

                // Get active workspace
                var activeWorkspace = await _dbContext.UserWorkspaces
                    .FirstOrDefaultAsync(uw => uw.UserId == UserId && uw.IsSelected == true);

                if (activeWorkspace == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 409, 
                        Message = "No active workspace found. Please activate one of your workspaces."
                    };
                }

                var activeUser = await _dbContext.Users
                   .Where(query => query.Id == UserId).FirstOrDefaultAsync();

                var workspaceId = activeWorkspace.WorkspaceId;

                var document = await _dbContext.Documents.Where(d => d.WorkspaceId == workspaceId && d.Id == id)
                                                         .Include(d => d.Files).ThenInclude(f => f.Overlays).ThenInclude(o => o.Signature)
                                                         .Include(d => d.Files).ThenInclude(d => d.FileLinks)
                                                         .Include(d => d.DocumentSetting)
                                                         .IgnoreQueryFilters()
                                                         .Include(d => d.Assignees.OrderBy(x => x.Indexing)).ThenInclude(a => a.Overlays)
                                                         .Include(d => d.Attachments)
                                                         .AsNoTracking()
                                                         .FirstOrDefaultAsync();

                if (document != null && document.Attachments.Any())
                {
                    foreach (var att in document.Attachments)
                    {
                         var response = await _uploadFileService.GetFile(att.FilePath);
                         att.FilePath = response.FilePath;
                    }
                }

                if (document == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Data not found." };
                }
                int currentMinutes = 1;
                string expirationWarning = null;

                if (document.AttachmentVideoExpirationDate.HasValue)
                {
                    var expirationDate = document.AttachmentVideoExpirationDate.Value;
                    var timeRemaining = expirationDate - DateTime.UtcNow;
                    
                    // Calculate minutes remaining for URL generation (if > 0)
                    currentMinutes = (int)timeRemaining.TotalMinutes;
                    
                    // Calculate remaining whole days
                    int? remainingDays = (int)timeRemaining.TotalDays;

                    if (currentMinutes > 0)
                    {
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
                            expirationWarning = $"Video expires in {remainingDays.Value} days";
                        }
                    }
                    else
                    {
                        document.AttachmentVideo = null;
                        document.AttachmentRecordedVideo = null;
                    }
                }
                else
                {
                    // Handle case where expiration date is null
                    if (!string.IsNullOrEmpty(document.AttachmentVideo))
                    {
                        document.AttachmentVideo = await _googleStorage.GenerateSignedUrl(document.AttachmentVideo, 30,false);
                    }
                    if (!string.IsNullOrEmpty(document.AttachmentRecordedVideo))
                    {
                        document.AttachmentRecordedVideo = await _googleStorage.GenerateSignedUrl(document.AttachmentRecordedVideo, 30,false);
                    }
                }

                await FetchDocumentDataAsync(document, activeUser.Id, activeUser.Email);

                if (document.Files.Any())
                {
                    document.Files = document.Files.OrderBy(x => x.Index).ToList();
                }

                // Initialize timezone helper with defaults
                var defaultTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                var dateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                var timeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                // Convert document dates
                var formattedCreatedAt = _timezoneHelper.ConvertToLocalTime(document.CreatedAt, defaultTimezone);
                var formattedUpdatedAt = document.UpdatedAd != null ? 
                    _timezoneHelper.ConvertToLocalTime(document.UpdatedAd.Value, defaultTimezone) : (DateTime?)null;

                // Create sanitized files data
                var sanitizedFiles = new List<object>();
                if (document.Files != null && document.Files.Any())
                {
                    foreach (var file in document.Files)
                    {
                        var fileCreatedAt = _timezoneHelper.ConvertToLocalTime(file.CreatedAt, defaultTimezone);
                        var fileUpdatedAt = _timezoneHelper.ConvertToLocalTime(file.UpdatedAd, defaultTimezone);

                        var sanitizedOverlays = new List<object>();
                        if (file.Overlays != null && file.Overlays.Any())
                        {
                            foreach (var overlay in file.Overlays)
                            {
                                var overlayCreatedAt = _timezoneHelper.ConvertToLocalTime(overlay.CreatedAt, defaultTimezone);
                                var overlayUpdatedAt = _timezoneHelper.ConvertToLocalTime(overlay.UpdatedAd, defaultTimezone);

                                object sanitizedSignature = null;
                                if (overlay.Signature != null)
                                {
                                    var signatureCreatedAt = _timezoneHelper.ConvertToLocalTime(overlay.Signature.CreatedAt, defaultTimezone);
                                    var signatureUpdatedAt = _timezoneHelper.ConvertToLocalTime(overlay.Signature.UpdatedAt, defaultTimezone);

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

                return new ResponseType { StatusCode = 200, Message = "Data found." ,Data = responseData};
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = "An error occurred while processing the request." };
            }
        }

        private async Task FetchDocumentDataAsync(Document document, int UserId, string UserEmail)
        {
            if (document.Status == e_signature_dotnet.Configurations.Enums.DocumentStatus.ManualCompleted)
            {
                document.MannualUploadedFile = await _googleStorage.GenerateSignedUrl(document.MannualUploadedFile, 30,false);
                return;
            }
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
        public async Task<ResponseType> UpdateDocumentsAsync(DocumentUpdateDto updateDocument, int CurrentUser, string Ip)
        {
             using var transaction= _dbContext.Database.BeginTransaction();
            try
            {
                var document = await _dbContext.Documents.Where(x => x.Id == updateDocument.Id)
                                                         .Include(d => d.User)
                                                         .Include(d => d.Files)
                                                         .ThenInclude(f => f.Overlays)
                                                         .Include(d => d.Assignees)
                                                         .ThenInclude(a => a.Overlays)
                                                         .Include(d => d.DocumentSetting)
                                                         .Include(d => d.Attachments).FirstOrDefaultAsync();

                var oldStatus = document?.Status;

             

                if (document == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "No data found." };
                }


                if (updateDocument.DocumentSetting != null)
                {
                    document.DocumentSetting.VideoRecordingOption = updateDocument.DocumentSetting.VideoRecordingOption;


                    // Parse VideoRecordingFor as semicolon-separated string
                    if (!string.IsNullOrWhiteSpace(updateDocument.DocumentSetting.VideoRecordingFor))
                    {
                        var parts = updateDocument.DocumentSetting.VideoRecordingFor
                            .Split(';', StringSplitOptions.RemoveEmptyEntries);
                        document.DocumentSetting.VideoRecordingFor = parts.Select(s => s.Trim()).ToList();
                    }
                    else
                    {
                        document.DocumentSetting.VideoRecordingFor = null;
                    }
                }


                if (updateDocument.Attachments != null)
                {

                    foreach (var attachment in document.Attachments)
                    {

                        _dbContext.Attachments.Remove(attachment);
                    }


                    document.Attachments.Clear();
                    foreach (var atth in updateDocument.Attachments)
                    {

                        var newAttachment = new Attachment
                        {
                            Name = atth.Name,
                            FilePath = atth.FilePath,
                        };
                        document.Attachments.Add(newAttachment);


                    }


                    _dbContext.Attachments.AddRange(document.Attachments);
                }





                document.EmailSubject = updateDocument.EmailSubject;
                document.EmailMessage = updateDocument.EmailMessage;
                document.SendingOption = updateDocument.SendingOption;
                document.CustomLink = updateDocument.CustomLink;
                document.Certificate = updateDocument.Certificate;
                document.MergerdFiles = updateDocument.MergerdFiles;
                document.ReferenceNummber = updateDocument.ReferenceNummber;
                document.RequestTypeId = updateDocument.RequestTypeId;

                if (document.whome != updateDocument.whome)
                {
                    document.whome = updateDocument.whome;
                }




                if (updateDocument.Assignees != null)
                {
                    var toBeDeletedAssignees = document.Assignees.Where(a => !updateDocument.Assignees.Any(aa => aa.Id == a.Id)).ToList();

                    if (toBeDeletedAssignees.Any())
                    {
                        foreach (var assignee in toBeDeletedAssignees)
                        {
                            _dbContext.Assignees.Remove(assignee);
                        }
                    }


                    document.Assignees.Clear();
                    var assignements = updateDocument.Assignees.Select(d => new Assignee
                    {
                        FullName = d.FullName,
                        AssignetDate = d.AssignetDate,
                        ExpireDate = d.ExpireDate,
                        DocumentId = d.DocumentId,
                        Email = d.Email,
                        status = d.status,
                        NewAssigneeEmail = d.NewAssigneeEmail,
                        NewAssigneeFullName = d.NewAssigneeFullName,
                        Indexing = d.Indexing,
                        IsOwner = d.IsOwner
                    }).ToList();

                    foreach (var assignement in assignements)
                    {
                        document.Assignees.Add(assignement);
                    }

                    _dbContext.Assignees.UpdateRange(document.Assignees);

                    document.whome = updateDocument.whome;
                }


                if (updateDocument.Files != null && updateDocument.Files.Any())
                {
                    foreach (var file in document.Files)
                    {
                        var updateFile = updateDocument.Files.FirstOrDefault(f => f.Id == file.Id);

                        if (updateFile == null) continue;

                        file.Title = updateFile.Title;
                        file.Size = updateFile.Size;
                        file.FileContent = updateFile.FileContent;
                        file.SignedFileContent = updateFile.SignedFileContent;

                        var newOverlays = updateFile.Overlays.Select(o => new Overlay
                        {
                            PositionX = o.PositionX,
                            PositionY = o.PositionY,
                            Height = o.Height,
                            Width = o.Width,
                            PageNo = o.PageNo,
                            OverlayType = o.OverlayType,
                            TextDescription = o.TextDescription,
                            IsChecked = o.IsChecked,
                            OverlayDate = o.OverlayDate,
                            OverlayText = o.OverlayText,
                            IpAddress = o.IpAddress,
                            Email = o.Email,
                            Label = o.Label,
                            SignatureId = o.SignatureId,
                            userId = o.userId,
                            FileId = o.FileId,
                        }).ToList();

                        var oldOverlayIds = file.Overlays.Select(o => o.Id).ToList();
                        var newOverlayIds = newOverlays.Select(o => o.Id).ToList();

                        var addedOverlayIds = newOverlayIds.Except(oldOverlayIds).ToList();

                        var addedOverlays = newOverlays.Where(o => addedOverlayIds.Contains(o.Id)).ToList();

                        // Clear old overlays and set new ones
                        file.Overlays.Clear();
                        file.Overlays = newOverlays;

                        // Add activities for new overlays (not present before)
                        foreach (var overlay in addedOverlays)
                        {
                            if (overlay.Assignee != null && overlay.PerformBy != null)
                            {
                                var activity = new Activity
                                {
                                    PerformBy = overlay.userId,
                                    Type = src.Configurations.Enums.ActivityType.Inputs,
                                    IpAddress = Ip,
                                    DocumentId = document.Id,
                                    OverlayType = overlay.OverlayType,
                                    Page = overlay.PageNo
                                };

                                document.Activities.Add(activity);
                            }
                            else if (overlay.Assignee == null)
                            {
                                var activity = new Activity
                                {
                                    PerformBy = overlay.userId,
                                    Type = src.Configurations.Enums.ActivityType.Inputs,
                                    IpAddress = Ip,
                                    DocumentId = document.Id,
                                    OverlayType = overlay.OverlayType,
                                    Page = overlay.PageNo
                                };

                                document.Activities.Add(activity);
                            }
                        }
                    }
                }

                var changes = document.GetChangeDescriptions();

                if (changes != null)
                {
                    document.Activities.Add(new Activity
                    {
                        PerformBy = CurrentUser,
                        Type = src.Configurations.Enums.ActivityType.NewEdit,
                        IpAddress = Ip,
                        DocumentId = document.Id,
                        Description = changes
                    });
                }


                await _dbContext.SaveChangesAsync();
                if (document.Status != oldStatus && document.Status == DocumentStatus.Self_Signed)
                {
                    var emails = new List<string> { document.User.Email };
                    Console.WriteLine("999 email");
                    Console.WriteLine("CC Email");
                    Console.WriteLine(document.User.CC);
                    string ccemail = document.User.CC;
                    var builder = new EmailSenderBuilder()
                        .WithOrganizationName(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.Workspace.Name : "QuataVex")
                        .AddBccRecipients(emails)
                        .AddCcRecipients(string.IsNullOrWhiteSpace(ccemail)
                            ? new List<string>() { }
                            : ccemail.Split(';').Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e.Trim()).ToList())
                        .WithApplicationName(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.Workspace.Name : "GalviRix")
                        .WithWorkspaceEmail(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.Workspace.Email : "support@quatavex.com"); ;
                    builder.SendEmail();
                }

                await transaction.CommitAsync();

                await _dbContext.SaveChangesAsync();

                _ = Task.Run(async () => {
                    try
                    {
                        await _googleStorage.UpdateVideoExpiryMetadataAsync(
                             document.RecordingName,
                             document.AttachmentVideoExpirationDate
                        );
                    }
                    catch (Exception)
                    {
                    }
                });

                return new ResponseType { StatusCode = 200, Message = "Document Updated Successfully." };
            }catch(Exception ex)
            {
                await transaction.RollbackAsync();
                return new ResponseType { StatusCode = 500, Message = ex.Message };
            }
        }

        public async Task<ResponseType> UpdateTemplateAsync(TemplateUpdateDto updateDocument, int CurrentUser, string Ip)
        {
            using var transaction = _dbContext.Database.BeginTransaction();
            try
            {
                var document = await _dbContext.Documents.Where(x => x.Id == updateDocument.Id)
                                                    .Include(d => d.User)
                                                    .Include(d => d.Files)
                                                    .ThenInclude(f => f.Overlays)
                                                    .Include(d => d.Assignees)
                                                    .ThenInclude(a => a.Overlays)
                                                    .Include(d => d.DocumentSetting)
                                                    .Include(d => d.Attachments).FirstOrDefaultAsync();



                if (document == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "No data found." };
                }


                if (updateDocument.DocumentSetting != null)
                {
                    document.DocumentSetting.VideoRecordingOption = updateDocument.DocumentSetting.VideoRecordingOption;


                    // Parse VideoRecordingFor as semicolon-separated string
                    if (!string.IsNullOrWhiteSpace(updateDocument.DocumentSetting.VideoRecordingFor))
                    {
                        var parts = updateDocument.DocumentSetting.VideoRecordingFor
                            .Split(';', StringSplitOptions.RemoveEmptyEntries);
                        document.DocumentSetting.VideoRecordingFor = parts.Select(s => s.Trim()).ToList();
                    }
                    else
                    {
                        document.DocumentSetting.VideoRecordingFor = null;
                    }
                }

                document.EmailSubject = updateDocument.EmailSubject;
                document.EmailMessage = updateDocument.EmailMessage;
                document.SendingOption = updateDocument.SendingOption;
                document.CustomLink = updateDocument.CustomLink;
                document.Certificate = updateDocument.Certificate;
                document.MergerdFiles = updateDocument.MergerdFiles;
                document.ReferenceNummber = updateDocument.ReferenceNummber;
                document.RequestTypeId = updateDocument.RequestTypeId;


                if (document.whome != updateDocument.whome)
                {
                    document.whome = updateDocument.whome;
                }


                if (updateDocument.Files != null && updateDocument.Files.Any())
                {
                    foreach (var file in document.Files)
                    {
                        var updateFile = updateDocument.Files.FirstOrDefault(f => f.Id == file.Id);

                        if (updateFile == null) continue;

                        file.Title = updateFile.Title;
                        file.Size = updateFile.Size;
                        file.FileContent = updateFile.FileContent;
                        file.SignedFileContent = updateFile.SignedFileContent;


                        if (updateFile.Overlays != null && updateFile.Overlays.Any())
                        {
                            if (file.Assignee != null)
                            {
                                foreach (var updateOverlay in updateFile.Overlays)
                                {
                                    var existingOverlay = file.Overlays.FirstOrDefault(o => o.Id == updateOverlay.Id);

                                    if (existingOverlay != null)
                                    {
                                        if (updateOverlay.SignatureId != null)
                                        {
                                            existingOverlay.SignatureId = updateOverlay.SignatureId;
                                        }

                                    }
                                }
                            }
                            else
                            {
                                file.Overlays.Clear();

                                file.Overlays = updateFile.Overlays.Select(o => new Overlay
                                {
                                    PositionX = o.PositionX,
                                    PositionY = o.PositionY,
                                    Height = o.Height,
                                    Width = o.Width,
                                    PageNo = o.PageNo,
                                    OverlayType = o.OverlayType,
                                    TextDescription = o.TextDescription,
                                    IsChecked = o.IsChecked,
                                    OverlayDate = o.OverlayDate,
                                    OverlayText = o.OverlayText,
                                    IpAddress = o.IpAddress,
                                    Email = o.Email,
                                    Label = o.Label,
                                    SignatureId = o.SignatureId,
                                    userId = o.userId,
                                    FileId = o.FileId,
                                }).ToList();
                            }
                        }
                    }
                }


                await _dbContext.SaveChangesAsync();

                await transaction.CommitAsync();

                await _dbContext.SaveChangesAsync();

                return new ResponseType { StatusCode = 200, Message = "Template Updated Successfully." };
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                return new ResponseType { StatusCode = 500, Message = ex.Message };
            }
        }

        #region Send again to all if general
        public async Task SendEmailToOthers(SendingOptions SendingOption, Document document, int userId, string organizationName ,List<Assignee> assignedList)
        {
            var plantype = document.Workspace.PlanType;
            document.CustomLink +=document.CustomLink.Contains("?") ? "" : $"d=documents/view?documentId={document.Id}&currentUserEmail=";
            string uuid = Guid.NewGuid().ToString();
            string subjectEmail = document.EmailSubject != null ? document.EmailSubject : $"{organizationName} sent you a document to sign ref#: {uuid}";


            switch (plantype)
            {   
                case PlanType.PROFESIONAL:
                    subjectEmail = $"{organizationName} sent you a document to sign ref#: {uuid}";
                    break;
                default:
                    subjectEmail = $"{organizationName} sent you a document to sign";
                    break;
            }

            var Activities = new Activity
                {
                    PerformBy = userId,
                    Type = src.Configurations.Enums.ActivityType.Sent,
                    DocumentId = document.Id
                };

            _dbContext.Activities.Add(Activities);

            switch (SendingOption)
            {
                case SendingOptions.SendToAll:
                    var emails = assignedList.Select(x => x.Email).ToList();
                    var orgLogo = await _googleStorage.GenerateSignedUrl(document.Workspace.OrgLogo, 525600,false);
                    var builder = new EmailSenderBuilder()
                        .WithOrganizationName(organizationName)
                        .AddBccRecipients(emails)
                        .WithSubject(subjectEmail)
                        .WithUserName("")
                        .WithWorkspaceName(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.FromWorkspace.Name : "")
                        .WithWorkspaceLogo(orgLogo)
                        .WithMessage(document.EmailMessage)
                        .WithLink(document.CustomLink)
                        .WithApplicationName(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.FromWorkspace.Name : "GalviRix")
                        .WithWorkspaceEmail(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.FromWorkspace.Email : "support@quatavex.com"); ;
                    builder.SendEmail();
                    break;
                case SendingOptions.SendInOrder:
                    var assignee = await _dbContext.Assignees
                        .Where(a => a.InProcess
                            && a.DocumentId == document.Id
                            && a.Email != null
                            && (a.status == AssignStatus.Pending))
                        .FirstOrDefaultAsync();
                    if (assignee is not null)
                    {
                        var emailsasignee = new List<string> { assignee.Email };

                        var orgLogo1 = await _googleStorage.GenerateSignedUrl(document.Workspace.OrgLogo, 525600,false);
                        var builder1 = new EmailSenderBuilder()
                            .WithOrganizationName(organizationName)
                            .AddToRecipients(emailsasignee)

                            .WithSubject(subjectEmail)
                            .WithUserName("")
                            .WithWorkspaceName(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.FromWorkspace.Name : "")
                            .WithWorkspaceLogo(orgLogo1)
                            .WithMessage(document.EmailMessage)
                            .WithLink(document.CustomLink)
                            .WithApplicationName(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.FromWorkspace.Name : "GalviRix")
                            .WithWorkspaceEmail(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.FromWorkspace.Email : "support@quatavex.com"); ;
                        builder1.SendEmail();

                    }
                    break;
                default:
                    break;
            }
        }
        private async Task ResendEmailToOthers(SendingOptions SendingOption, Document document, string authUserName, string organizationName, string fromWorkspaceName, string orgLogo, string? workSpaceEmail)
        {
            document.CustomLink += $"d=documents/view?documentId={document.Id}&currentUserEmail=";
            var emails = document.Assignees.Select(x => x.Email).ToList();
            switch (SendingOption)
            {
                case SendingOptions.SendToAll:
                    var builder = new EmailSenderBuilder()
                        .WithOrganizationName(organizationName)
                        .AddBccRecipients(emails)
                        .WithSubject($"{organizationName} has sent you a document to sign")
                        .WithUserName(authUserName)
                        .WithWorkspaceName(fromWorkspaceName)
                        .WithWorkspaceLogo(orgLogo)
                        .WithMessage(document.EmailMessage)
                        .WithLink(document.CustomLink)
                         .WithApplicationName(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.FromWorkspace.Name : "GalviRix")
                        .WithWorkspaceEmail(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.FromWorkspace.Email : "support@quatavex.com"); ;
                    builder.SendEmail();
                    break;
                case SendingOptions.SendInOrder:
                    var assignee = await _dbContext.Assignees.Where(a => a.InProcess
                                                                 &&
                                                                 a.DocumentId == document.Id
                                                                 && a.Email != null
                                                                 && (a.status == AssignStatus.Pending)
                                                                )
                                                            .FirstOrDefaultAsync();
                    if (assignee is not null)
                    {
                        var emailsasignee = new List<string> { assignee.Email };
                        var builder1 = new EmailSenderBuilder()
                                            .WithOrganizationName(organizationName)

                                            .AddToRecipients(emailsasignee)
                                            .WithSubject($"{organizationName} has sent you a document to sign")
                                            .WithUserName(authUserName)
                                            .WithWorkspaceName(document.FromWorkspace.Name)
                                            .WithWorkspaceLogo(orgLogo)
                                            .WithMessage(document.EmailMessage)
                                            .WithLink(document.CustomLink)
                                             .WithApplicationName(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.FromWorkspace.Name : "GalviRix")
                                            .WithWorkspaceEmail(document.Workspace.PlanType == PlanType.PROFESIONAL ? document.FromWorkspace.Email : "support@quatavex.com"); ;
                      
                        builder1.SendEmail();
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

      
            
        public async Task<IActionResult> DeleteDocumentAsync([FromBody] int id,int CurrentUser, string Ip)
        {
             var document=await _dbContext.Documents.Where(x => x.Id == id && x.IsDeleted == false).FirstOrDefaultAsync();
            if (document == null) {
                return NotFound(new { message = "No such document found"});
            }
            document.IsDeleted = true;
            var activities = new Activity
            {
                IpAddress = Ip,
                DocumentId = document.Id,
                Type = src.Configurations.Enums.ActivityType.Deleted,
                PerformBy = CurrentUser,
                CreatedAt = DateTime.UtcNow,
            };
            _dbContext.Activities.Add(activities);
            await _dbContext.SaveChangesAsync();
            return Ok(new { message = "Document deleted successfully"});
        }

        public async Task<ResponseType> UpsertOverlayText(int id, string text, string ipAddress, int documentId)
        {
            using var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                var UserId = _jwtToken.ExtractUserId();

                var getOverlay = await _dbContext.Overlays
                    .Include(x => x.Assignee)
                    .FirstOrDefaultAsync(x => x.Id == id);

                if (getOverlay == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Overlay not found."
                    };
                }
                getOverlay.OverlayText = text;
                getOverlay.IpAddress = ipAddress;
                getOverlay.UpdatedAd= DateTime.UtcNow;

                _dbContext.Overlays.Update(getOverlay);

                var activities = new Activity
                {
                    PerformBy = UserId,
                    Type = src.Configurations.Enums.ActivityType.InputText,
                    IpAddress = ipAddress,
                    TextInput=text,
                    DocumentId= documentId
                };

                _dbContext.Activities.Add(activities);

                await transaction.CommitAsync();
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
