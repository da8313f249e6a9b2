/*
 * Updates an existing document or template from a DocumentUpdateDto inside one database
 * transaction on the shared context, and reports the outcome as a status-code response instead of
 * throwing. It first deletes stored assignees that are missing from the request, along with their
 * overlays. It then creates or edits the remaining assignees and syncs each file's overlays.
 * Finally it writes the document settings and fields, broadcasts the status over SignalR, records
 * a history entry and commits. Several SaveChangesAsync calls run inside the transaction, so
 * generated ids and saved assignees are visible to the steps after them. Any exception rolls
 * everything back and comes back as a 500.
 */
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.Services;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.DTO.Overlay;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Services;
using e_signature_dotnet.src.SignalRChatHub;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.Repositories.DocRepo
{
    public partial class DocumentRepo : IDocumentRepo
    {
        public async Task<ResponseType> UpdateDocumentsAsyncOldMethod(DocumentUpdateDto documentDto, int currentUser, string ip)
        {
            // The transaction is opened on the injected _dbContext, so every SaveChangesAsync
            // below writes inside it and none of those writes is final until the commit near the
            // end.
            var transaction = await _dbContext.Database.BeginTransactionAsync();

            try
            {
                // Query filters are ignored, so a document they would hide can still be edited;
                // its assignees are loaded for the deletion pass that follows.
                var doc = await _dbContext
                    .Documents.IgnoreQueryFilters().Include(xx=>xx.Assignees)
                    .FirstOrDefaultAsync(x => x.Id == documentDto.DocumentId);
                if (doc is null)
                {
                    await transaction.RollbackAsync();
                    return new() { StatusCode = 404, Message = "No document found with the provided id." };
                }
                var user = await _dbContext.Users.FirstOrDefaultAsync(query => query.Id == currentUser);
                if (user is null)
                {
                    await transaction.RollbackAsync();
                    return new() { StatusCode = 404, Message = "No document/user found against the provided id." };
                }
                // This is the request's own list, not a copy, so the RemoveAll below edits the DTO
                // itself.
                var assignees = documentDto.Assignees;

                var assigneesTodelete = doc.Assignees.ToList();
                List<Assignee> assigneesToRemove = new List<Assignee>();
                // Any stored assignee whose id is absent from the request is deleted along with
                // its overlays. Example: stored ids 4, 5 and 6 against request ids 4 and 6 plus
                // one entry with no id means assignee 5 and its overlays are removed.
                foreach (var assignee in assigneesTodelete)
                {
                    var idExists = assignees.Any(x=>x.id == assignee.Id);
                    if (!idExists)
                    {
                        var overlay = _dbContext.Overlays.Where(o => o.AssigneeId == assignee.Id).ToList();
                        _dbContext.Overlays.RemoveRange(overlay);
                        assigneesToRemove.Add(assignee);
                        assignees.RemoveAll(x => x.id == assignee.Id);
                    }
                }
                _dbContext.Assignees.RemoveRange(assigneesToRemove);
                // Saving here, before assignees are created or edited, means the later email
                // lookups for overlays can no longer find a removed assignee.
                await _dbContext.SaveChangesAsync();
                // The first entry of the request list is skipped, so it is neither created nor
                // updated here; with three entries only the second and third are processed.
                foreach (var assignee in assignees.Skip(1))
                {
                    // An entry with no id is treated as a new assignee for this document.
                    if (assignee.id is null)
                    {
                        Assignee a = new Assignee()
                        {
                            Authorization = assignee.Authorization,
                            Salutation = assignee.Salutation,
                            VerificationNumber = assignee.VerificationNumber,
                            FilePassword = string.IsNullOrEmpty(assignee.FilePassword) ? null : assignee.FilePassword,
                            countryCode = assignee.CountryCode, //phone number country code
                            FirstName = assignee.FirstName,
                            LastName = assignee.LastName,
                            Email = assignee.Email,
                            SenderOrReciver = assignee.SenderOrReciver,
                            Title = assignee.Title,
                            AttachmentText = assignee.AttachmentText,
                            Indexing = assignee.Indexing,
                            Color = assignee.Color,
                            DocumentId = documentDto.DocumentId
                        };
                        // It is saved at once so that a.Id is generated before the Assigned
                        // activity below refers to it.
                        _dbContext.Assignees.Add(a);
                        await _dbContext.SaveChangesAsync();
                        var userRole = await _dbContext.UserRole.FirstOrDefaultAsync(ur => ur.Name == "GuestUser");
                        Models.Activity activity = new Models.Activity()
                        {
                            IpAddress = ip,
                            DocumentId = doc.Id,
                            Type = src.Configurations.Enums.ActivityType.Assigned,
                            PerformBy = currentUser,
                            AssignTo = a.Id,
                            CreatedAt = DateTime.UtcNow,
                        };

                        _dbContext.Activities.Add(activity);
                        await _dbContext.SaveChangesAsync();

                        a = null;
                        continue;
                    }
                    // An entry with an id is edited only when that assignee exists and belongs to
                    // this document; any other id is passed over without error.
                    var foundAssignee = await _dbContext.Assignees.FindAsync(assignee.id);
                    if (foundAssignee != null && foundAssignee.DocumentId == doc.Id)
                    {
                        foundAssignee.Authorization = assignee.Authorization;
                        foundAssignee.Salutation = assignee.Salutation;
                        foundAssignee.VerificationNumber = assignee.VerificationNumber;
                        foundAssignee.countryCode = assignee.CountryCode; //phone number country code
                        foundAssignee.FirstName = assignee.FirstName;
                        foundAssignee.LastName = assignee.LastName;
                        foundAssignee.Email = assignee.Email;
                        foundAssignee.AttachmentText = assignee.AttachmentText;
                        foundAssignee.Indexing = assignee.Indexing;
                        // The password is copied as given here, whereas creation above turns an
                        // empty string into null.
                        foundAssignee.FilePassword = assignee.FilePassword;
                        foundAssignee.SenderOrReciver = assignee.SenderOrReciver;
                        foundAssignee.Title = assignee.Title;
                        foundAssignee.Color = assignee.Color;

                        // An Edited activity is recorded for every matched entry, even when none
                        // of its fields actually changed.
                        Models.Activity activity = new Models.Activity()
                        {
                            IpAddress = ip,
                            DocumentId = doc.Id,
                            Type = src.Configurations.Enums.ActivityType.Edited,
                            PerformBy = currentUser,
                            AssignTo = foundAssignee.Id,
                            CreatedAt = DateTime.UtcNow
                        };
                        _dbContext.Activities.Add(activity);

                        _dbContext.Assignees.Update(foundAssignee);
                    }
                }
                // Saving before the file pass lets the overlay lookups below find new and edited
                // assignees by email.
                await _dbContext.SaveChangesAsync();
                // A request file whose id is not in the Files table is added as a new file. Any
                // other file is edited in place and has its overlays synced.
                foreach (var file in documentDto.Files)
                {
                    var currentFile = await _dbContext.Files.FindAsync(file.Id);
                    if (currentFile is null)
                    {
                        var newFile = new Models.File()
                        {
                            Overlays = [],
                            Title = file.Title,
                            DocumentId = doc.Id
                        };
                        if (file.Overlays != null)
                        {
                            foreach (var dtoOverlay in file.Overlays)
                            {
                                // FileId is taken from newFile.Id before that id is generated; the
                                // overlay is linked through newFile.Overlays when the file is
                                // saved. AssigneeId comes from matching the overlay's email among
                                // this document's assignees, and stays null when nothing matches.
                                var overlay = new Models.Overlay()
                                {
                                    PageNo = dtoOverlay.PageNo,
                                    IsRequired = dtoOverlay.IsRequired,
                                    IsMultilines = dtoOverlay.IsMultilines,
                                    IsChecked = dtoOverlay.IsChecked,
                                    FileId = newFile.Id,
                                    Email = dtoOverlay.Email,
                                    OverlayType = dtoOverlay.OverlayType,
                                    PositionX = dtoOverlay.PositionX,
                                    PositionY = dtoOverlay.PositionY,
                                    TextDescription = dtoOverlay.TextDescription,
                                    Width = dtoOverlay.Width,
                                    Height = dtoOverlay.Height,
                                    OverlayDate = dtoOverlay.OverlayDate,
                                    AssigneeId = (await _dbContext.Assignees.FirstOrDefaultAsync(u => u.Email == dtoOverlay.Email && u.DocumentId == doc.Id))?.Id
                                };
                                newFile.Overlays.Add(overlay);

                            }
                        }


                        // Uploads are logged without an AssignTo, unlike the assignee activities.
                        Models.Activity doc1 = new()
                        {
                            IpAddress = ip,
                            DocumentId = doc.Id,
                            Type = src.Configurations.Enums.ActivityType.Uploaded,
                            PerformBy = currentUser,
                            CreatedAt = DateTime.UtcNow
                        };
                        _dbContext.Activities.Add(doc1);
                        // The new file is attached through doc.Files, so it is inserted with its
                        // overlays on the next save.
                        doc.Files ??= new List<Models.File>();
                        doc.Files.Add(newFile);
                        continue;
                    }


                    // Title and size of an existing file are overwritten from the request.
                    currentFile.Title = file.Title;
                    currentFile.Size = file.Size;
                    currentFile.Overlays = new List<Models.Overlay>();
                    if (file.Overlays != null && file.Overlays.Count > 0)
                    {
                        // This holds every stored overlay of the file. Overlays named by id in the
                        // request are taken out of it, and whatever is left is deleted after the
                        // loop. Example: stored overlays 1, 2 and 3, with a request listing 1, 3
                        // and one new overlay, leaves 2 to be deleted.
                        var ids = await _dbContext.Overlays.Where(o => o.FileId == currentFile.Id).ToListAsync();
                        foreach (var dtoOverlay in file.Overlays)
                        {
                            if (dtoOverlay.id is not null)
                            {
                                ids.RemoveAll(o => o.Id == dtoOverlay.id);
                                // Only the fields below are copied, so an existing overlay keeps
                                // its stored OverlayDate and IsChecked. AssigneeId is re-resolved
                                // from the email each time.
                                var overlay = await _dbContext.Overlays.FindAsync(dtoOverlay.id);
                                overlay.TextDescription = dtoOverlay.TextDescription;
                                overlay.PageNo = dtoOverlay.PageNo;
                                overlay.Email = dtoOverlay.Email;
                                overlay.Width = dtoOverlay.Width;
                                overlay.Height = dtoOverlay.Height;
                                overlay.FileId = currentFile.Id;
                                overlay.OverlayType = dtoOverlay.OverlayType;
                                overlay.PositionX = dtoOverlay.PositionX;
                                overlay.PositionY = dtoOverlay.PositionY;
                                overlay.AssigneeId = (await _dbContext.Assignees.FirstOrDefaultAsync(u => u.Email == dtoOverlay.Email && u.DocumentId == doc.Id))?.Id;
                                overlay.IsRequired = dtoOverlay.IsRequired;
                                overlay.IsMultilines = dtoOverlay.IsMultilines;
                            }
                            else
                            {
                                // Creating a new overlay requires a role named GuestUser; if none
                                // exists, the whole update ends here with a 404 before the commit.
                                var userRole = await _dbContext.UserRole.Where(ur => ur.Name == "GuestUser").FirstOrDefaultAsync();
                                if (userRole == null)
                                {
                                    return new() { StatusCode = 404, Message = "No such role has been created on the server, Please contact your service provider." };
                                }
                                var assignee = await _dbContext.Assignees.FirstOrDefaultAsync(u => u.Email == dtoOverlay.Email && u.DocumentId == doc.Id);
                                var overlay = new Models.Overlay()
                                {

                                    TextDescription = dtoOverlay.TextDescription,
                                    PageNo = dtoOverlay.PageNo,
                                    Email = dtoOverlay.Email,
                                    OverlayDate = dtoOverlay.OverlayDate,
                                    Width = dtoOverlay.Width,
                                    Height = dtoOverlay.Height,
                                    FileId = currentFile.Id,
                                    OverlayType = dtoOverlay.OverlayType,
                                    AssigneeId = assignee?.Id,
                                    IsChecked = dtoOverlay.IsChecked,
                                    IsMultilines = dtoOverlay.IsMultilines,
                                    IsRequired = dtoOverlay.IsRequired,
                                    PositionX = dtoOverlay.PositionX,
                                    PositionY = dtoOverlay.PositionY
                                };

                                // The new overlay carries the file id directly and is also added
                                // to currentFile.Overlays.
                                currentFile.Overlays.Add(overlay);

                            }

                        }
                        await _dbContext.SaveChangesAsync();
                        // This removal is written by the save after the file loop.
                        if (ids.Count > 0)
                        {
                            _dbContext.Overlays.RemoveRange(ids);
                        }
                    }
                    else
                    {
                        // A null or empty overlay list in the request clears every overlay on the
                        // file.
                        var pdf = await _dbContext.Overlays.Where(o => o.FileId == currentFile.Id).ToListAsync();
                        _dbContext.RemoveRange(pdf);
                    }

                }
                await _dbContext.SaveChangesAsync();


                // The settings row is updated when one exists and created otherwise. The request
                // must carry DocumentSetting; without it the access below throws and the update
                // returns 500.
                var setting = _dbContext.DocumentSettings.FirstOrDefault(d => d.DocumentId == doc.Id);

                if (setting != null)
                {
                    setting.StatusNotificationMedium = documentDto.DocumentSetting.StatusNotificationMedium;
                    setting.ChatNotificationMedium = documentDto.DocumentSetting.ChatNotificationMedium;
                    setting.AddAttachment = documentDto.DocumentSetting.addAttachment;
                    setting.SignatureDelegation = documentDto.DocumentSetting.signatureDelegation;
                    setting.expireAfter = documentDto.DocumentSetting.expireAfter;
                    setting.ReminderInterval = documentDto.DocumentSetting.ReminderInterval;
                    setting.ReminderMedium = documentDto.DocumentSetting.ReminderMedium;
                    setting.DocumentShare = documentDto.DocumentSetting.documentShare;
                    setting.DownloadAttachment = documentDto.DocumentSetting.downloadAttachment;
                    setting.DownloadUnsignedDocument = documentDto.DocumentSetting.downloadUnsignedDocument;
                    setting.ReminderInterval = documentDto.DocumentSetting.ReminderInterval;
                }
                else
                {
                    setting = new DocumentSetting()
                    {
                        StatusNotificationMedium = documentDto.DocumentSetting.StatusNotificationMedium,
                        ChatNotificationMedium = documentDto.DocumentSetting.ChatNotificationMedium,
                        AddAttachment = documentDto.DocumentSetting.addAttachment,
                        SignatureDelegation = documentDto.DocumentSetting.signatureDelegation,
                        expireAfter = documentDto.DocumentSetting.expireAfter,
                        ReminderInterval = documentDto.DocumentSetting.ReminderInterval,
                        ReminderMedium = documentDto.DocumentSetting.ReminderMedium,
                        DocumentShare = documentDto.DocumentSetting.documentShare,
                        DownloadAttachment = documentDto.DocumentSetting.downloadAttachment,
                        DownloadUnsignedDocument = documentDto.DocumentSetting.downloadUnsignedDocument,
                    };
                    setting.ReminderInterval = documentDto.DocumentSetting.ReminderInterval;
                    setting.DocumentId = doc.Id;
                    _dbContext.DocumentSettings.Add(setting);
                }

                // The video is uploaded only when one is sent. An upload that does not return 200
                // keeps the previous AttachmentVideo and does not fail the update.
                if (documentDto.AttachmentVideo != null)
                {
                    var bucketDirectory = _configuration["Attachments:Attachments"];
                    var fileResponse = await _uploadFileService.UploadFile( bucketDirectory,documentDto.AttachmentVideo);
                    if (fileResponse.StatusCode == 200)
                    {
                        doc.AttachmentVideo = fileResponse.FilePath;
                    }
                }
                // These fields are overwritten from the request even when the request values are
                // null.
                doc.AttachmentLink = documentDto.AttachmentLink;
                doc.CustomLink = documentDto.CustomLink;
                doc.EmailMessage = documentDto.EmailMessage;
                doc.UpdatedAd = DateTime.UtcNow;
                doc.whome = documentDto.whome;
                doc.EmailSubject = documentDto.EmailSubject;
                doc.SendingOption = documentDto.SendingOption;
 
                doc.Type = documentDto.Type;
                doc.Authorization = documentDto.Authorization;

                // Only the exact lowercase value "draft" sets Draft; any other action type leaves
                // the status as it was.
                if(documentDto.ActionType == "draft")
                {
                    doc.Status = DocumentStatus.Draft;
                }
                _dbContext.Documents.Update(doc);

                // The status is broadcast to every connected client before the final save and
                // commit, so clients are told even if a later step fails and rolls back.
                await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload { DocId = doc.Id, Status = doc.Status, StringStatus = doc.Status.ToString()});
                // The time is shown in the zone resolved for this user and their active
                // organization. prettyDate already includes the time to the second, while
                // prettyTime repeats it to the minute and, unlike prettyDate, uses the current
                // culture.
                var timeZone = await TimezoneHelper.GetTimezone(currentUser, user.ActiveOrganizationId, _dbContext);
                var convertedNow = TimezoneHelper.ConvertToLocalTime(DateTime.UtcNow, timeZone);
                var prettyDate = convertedNow.ToString("MMM dd, yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                var prettyTime = convertedNow.ToString("hh:mm tt");
                // The names are HTML-encoded inside message because it carries markup, while the
                // Name field stores them unencoded.
                if (documentDto.ActionType == "draft"){

                    DocumentHistory history = new DocumentHistory(){
                        DocumentId = doc.Id,
                        Name = $"{user.FirstName} {user.LastName}",
                        status = DocumentHistoryStatus.Edited,
                        message = $"<b>{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has changed the status to <i>`Draft`</i> on {prettyDate} at {prettyTime}",
                        CreatedAt = DateTime.UtcNow
                    };
                    _dbContext.DocumentHistories.Add(history);
                }else{

                    DocumentHistory history = new DocumentHistory(){
                        DocumentId = doc.Id,
                        Name = $"{user.FirstName} {user.LastName}",
                        status = DocumentHistoryStatus.Edited,
                        message = $"<b>{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has updated the document on {prettyDate} at {prettyTime}",
                        CreatedAt = DateTime.UtcNow
                    };
                    _dbContext.DocumentHistories.Add(history);
                }
                // This save writes the settings, the document fields, the pending overlay removals
                // and the history entry. The commit then makes every earlier save in the
                // transaction durable.
                await _dbContext.SaveChangesAsync();
                await transaction.CommitAsync();

                // DocumentType.Document gets the document wording; any other type is reported as a
                // template.
                return new() { StatusCode = 200, Message = doc.Type == Configurations.Enums.DocumentType.Document ? "Document updated successfully." : "Template updated successfully." };
            }
            catch (Exception e)
            {
                // Any exception rolls back all saves made in the transaction and is returned as a
                // 500 carrying the exception message; nothing is rethrown to the caller.
                await transaction.RollbackAsync();
                return new() { StatusCode = 500, Message = e.Message };
            }
        }
    }
}
