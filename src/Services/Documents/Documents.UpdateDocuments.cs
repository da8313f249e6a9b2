/*
 * Applies an edit request to an existing document or template inside one database transaction and
 * reports the result as a status code and message. It reconciles the stored assignees with the
 * incoming list, then reconciles files and their overlays, then upserts the document's settings,
 * optionally uploads an attachment video, and finally copies the remaining scalar fields onto the
 * document. Several SaveChanges calls run along the way so that generated ids and updated emails
 * are visible to later steps, but nothing becomes durable until the commit at the end. Any
 * exception rolls the whole edit back and returns 500 with the exception message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using e_signature_dotnet.src.DTO.Documents;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Models;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Utils;
using e_signature_dotnet.src.Configurations.Enums;
using System.Text.Json;
using e_signature_dotnet.src.DTO;
using Google.Cloud.Storage.V1;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Amazon.Runtime.Internal;
using Hangfire;
using e_signature_dotnet.src.DTO.Overlay;

namespace e_signature_dotnet.src.Services.Documents;

public partial class Documents : ControllerBase, IDocuments

{
    /// <summary>
    /// Returns 404 when the document id is unknown, 200 on success, and 500 on any thrown
    /// exception. CurrentUser and Ip are recorded on every Activity row this method creates.
    /// </summary>
    public async Task<ResponseType> UpdateDocumentsAsync(DocumentUpdateDto updateDocument, int CurrentUser, string Ip)
    {
        // A single transaction covers every SaveChanges below, so a failure part-way leaves no
        // partial assignee, file or overlay changes behind.
        using (var transaction = await _dbContext.Database.BeginTransactionAsync())
        {
            try
            {
                // IgnoreQueryFilters bypasses any global filters on Documents, so the document is
                // found even if a filter would hide it. Assignees are loaded eagerly because the
                // next step compares them with the incoming list.
                var doc = await _dbContext.Documents
                .IgnoreQueryFilters()
                .Include(xx => xx.Assignees)
                .FirstOrDefaultAsync(x => x.Id == updateDocument.DocumentId);
                if (doc is null)
                {
                    // Nothing has been written yet, but the transaction is still closed explicitly
                    // before the early return.
                    await transaction.RollbackAsync();
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No document found with the provided id."
                    };
                }
                // This is the request's own list, so the RemoveAll calls below change the caller's
                // DTO.
                var updateAssignees = updateDocument.Assignees;
                var documentAssignees = doc.Assignees.ToList();
                var assigneesDb = new List<Assignee>();
                // Each stored assignee whose id is absent from the incoming list is deleted along
                // with all its overlays. Incoming entries with a null id never match a stored id.
                // Example: stored 5, 7 and 9, incoming ids 5, null and 7, so only 9 and its
                // overlays are removed.
                foreach (var item in documentAssignees)
                {
                    if (!updateAssignees.Any(x => x.id == item.Id))
                    {
                        var overlaysUser = _dbContext.Overlays.Where(o => o.AssigneeId == item.Id).ToList();
                        _dbContext.Overlays.RemoveRange(overlaysUser);
                        assigneesDb.Add(item);
                        updateAssignees.RemoveAll(x => x.id == item.Id);
                    }
                }
                _dbContext.Assignees.RemoveRange(assigneesDb);
                // Deletions are saved before any assignee is added or edited, inside the open
                // transaction.
                await _dbContext.SaveChangesAsync();
                // Skip(1) leaves the first incoming entry untouched, so it is neither created nor
                // edited and gets no activity. Continuing the example above, assignee 5 is
                // skipped, the null-id entry is created and 7 is edited.
                foreach (var item in updateAssignees.Skip(1))
                {
                    // A null id marks a new assignee. Any non-null id is treated as an edit of an
                    // existing row.
                    if (item.id == null)
                    {
                        // An empty FilePassword is stored as null here, whereas the edit branch
                        // below copies the incoming value as it is.
                        var assignee = new Assignee
                        {
                            Authorization = item.Authorization,
                            Salutation = item.Salutation,
                            VerificationNumber = item.VerificationNumber,
                            countryCode = item.CountryCode,
                            FirstName = item.FirstName,
                            LastName = item.LastName,
                            Email = item.Email,
                            AttachmentText = item.AttachmentText,
                            Indexing = item.Indexing,
                            FilePassword = !String.IsNullOrEmpty(item.FilePassword) ? item.FilePassword : null,
                            SenderOrReciver = item.SenderOrReciver,
                            Title = item.Title,
                            Color = item.Color,
                            DocumentId = updateDocument.DocumentId,
                        };
                        _dbContext.Assignees.Add(assignee);
                        // Saving here gives the new assignee its generated Id, which the Assigned
                        // activity below needs for AssignTo.
                        await _dbContext.SaveChangesAsync();

                        var guestRole = await _dbContext.UserRole
                    .FirstOrDefaultAsync(ur => ur.Name == "GuestUser");

                        var documentActivity = new Activity()
                        {
                            IpAddress = Ip,
                            DocumentId = doc.Id,
                            Type = ActivityType.Assigned,
                            PerformBy = CurrentUser,
                            AssignTo = assignee.Id,
                            CreatedAt = DateTime.UtcNow
                        };
                        _dbContext.Activities.Add(documentActivity);
                        await _dbContext.SaveChangesAsync();
                        assignee = null;
                    }
                    else
                    {
                        // The row is looked up by key alone, and the document check then ignores
                        // ids that belong to another document or match no row, without any error.
                        var assignee = await _dbContext.Assignees.FindAsync(item.id);
                        if (assignee != null && assignee.DocumentId == doc.Id)
                        {
                            assignee.Authorization = item.Authorization;
                            assignee.Salutation = item.Salutation;
                            assignee.VerificationNumber = item.VerificationNumber;
                            assignee.countryCode = item.CountryCode;
                            assignee.FirstName = item.FirstName;
                            assignee.LastName = item.LastName;
                            assignee.Email = item.Email;
                            assignee.AttachmentText = item.AttachmentText;
                            assignee.Indexing = item.Indexing;
                            assignee.FilePassword = item.FilePassword;
                            assignee.SenderOrReciver = item.SenderOrReciver;
                            assignee.Title = item.Title;
                            assignee.Color = item.Color;
                            // Edited activities and the modified assignees are saved together at
                            // the SaveChanges after this loop.
                            var documentActivity = new Activity()
                            {
                                IpAddress = Ip,
                                DocumentId = doc.Id,
                                Type = ActivityType.Edited,
                                PerformBy = CurrentUser,
                                AssignTo = assignee.Id,
                                CreatedAt = DateTime.UtcNow
                            };
                            _dbContext.Activities.Add(documentActivity);
                            _dbContext.Assignees.Update(assignee);
                        }
                    }

                }
                // Saving edited assignees before the files are processed ensures the email lookups
                // used to set overlay AssigneeId query the updated emails.
                await _dbContext.SaveChangesAsync();
                //*************** add files in files database************//
                foreach (var item in updateDocument.Files)
                {
                    // The lookup is by key only. When no File row has this id, the entry is
                    // created as a new file on this document.
                    var fil = await _dbContext.Files.FindAsync(item.Id);
                    if (fil == null)
                    {
                        // The file gets no explicit Id here. Its overlays are attached through its
                        // Overlays collection, so EF Core fills in their foreign key when the
                        // document is saved.
                        var fileDoc = new e_signature_dotnet.Models.File()
                        {
                            Overlays = new List<e_signature_dotnet.Models.Overlay>(),
                            Title = item.Title,
                            DocumentId = doc.Id
                        };
                        if (item.Overlays != null)
                        {
                            foreach (var item2 in item.Overlays)
                            {
                                var overlay = new Overlay()
                                {
                                    PageNo = item2.PageNo,
                                    IsRequired = item2.IsRequired,
                                    IsMultilines = item2.IsMultilines,
                                    IsChecked = item2.IsChecked,
                                    FileId = fileDoc.Id,
                                    Email = item2.Email,
                                    OverlayType = item2.OverlayType,
                                    PositionX = item2.PositionX,
                                    PositionY = item2.PositionY,
                                    TextDescription = item2.TextDescription,
                                    Width = item2.Width,
                                    Height = item2.Height,
                                    OverlayDate = item2.OverlayDate,
                                    AssigneeId = (await _dbContext.Assignees.FirstOrDefaultAsync(u => u.Email == item2.Email && u.DocumentId == doc.Id))?.Id,
                                };
                                fileDoc.Overlays.Add(overlay);
                            }
                        }
                        // Uploaded activities carry no AssignTo, unlike the Assigned and Edited
                        // ones.
                        var documentActivity = new Activity()
                        {
                            IpAddress = Ip,
                            DocumentId = doc.Id,
                            Type = ActivityType.Uploaded,
                            PerformBy = CurrentUser,
                            CreatedAt = DateTime.UtcNow
                        };
                        _dbContext.Activities.Add(documentActivity);
                        // Only Assignees were included in the query, so Files may not be loaded
                        // and the collection is created if it is null.
                        if (doc.Files == null)
                        {
                            doc.Files = new List<e_signature_dotnet.Models.File>();
                        }
                        // The new file is persisted through the document's Files collection by the
                        // final save.
                        doc.Files.Add(fileDoc);
                    }
                    else
                    {
                        fil.Title = item.Title;
                        fil.Size = item.Size;
                        fil.Overlays = new List<e_signature_dotnet.Models.Overlay>();
                        // A non-empty overlay list reconciles the file's overlays. A null or empty
                        // list falls to the else branch, which deletes every overlay on the file.
                        if ((item.Overlays?.Count ?? 0) > 0)
                        {
                            // Stored overlays are collected first. Those matched by an incoming id
                            // are struck from this list, and whatever remains is deleted
                            // afterwards. Example: stored 1, 2 and 3, incoming ids 2 and null, so
                            // 2 is updated, one overlay is added, and 1 and 3 are removed.
                            var oldOverlays = await _dbContext.Overlays
                                                    .Where(o => o.FileId == fil.Id)
                                                    .ToListAsync();
                            foreach (var i in item.Overlays)
                            {
                                if (i.id != null)
                                {
                                    oldOverlays.RemoveAll(o => o.Id == i.id);
                                    // The id is trusted to name an existing overlay. Its FileId is
                                    // then set to this file even if it previously belonged to
                                    // another one.
                                    var cfg = await _dbContext.Overlays.FindAsync(i.id);
                                    cfg.TextDescription = i.TextDescription;
                                    cfg.PageNo = i.PageNo;
                                    cfg.Email = i.Email;
                                    cfg.Width = i.Width;
                                    cfg.Height = i.Height;
                                    cfg.FileId = fil.Id;
                                    cfg.OverlayType = i.OverlayType;
                                    cfg.PositionX = i.PositionX;
                                    cfg.PositionY = i.PositionY;
                                    // The assignee is resolved again by email within the document,
                                    // so changing an overlay's email can move it to another
                                    // assignee or clear the link.
                                    cfg.AssigneeId = (await _dbContext.Assignees.FirstOrDefaultAsync(u => u.Email == i.Email && u.DocumentId == doc.Id))?.Id;
                                    cfg.IsRequired = i.IsRequired;
                                    cfg.IsMultilines = i.IsMultilines;
                                }
                                else
                                {
                                    // Adding a new overlay to an existing file requires a role
                                    // named GuestUser. Without it the method returns 404, and
                                    // because the transaction is never committed, disposing it
                                    // discards the earlier saves.
                                    var guestRole = await _dbContext.UserRole
                    .Where(ur => ur.Name == "GuestUser")
                    .FirstOrDefaultAsync();
                                    if (guestRole == null)
                                    {
                                        return new ResponseType()
                                        {
                                            StatusCode = 404,
                                            Message = "No such role has been created on the server, Please contact your service provider."
                                        };
                                    }
                                    var assignee = await _dbContext.Assignees
                                        .FirstOrDefaultAsync(u => u.Email == i.Email && u.DocumentId == doc.Id);
                                    var obj = new Overlay
                                    {
                                        TextDescription = i.TextDescription,
                                        PageNo = i.PageNo,
                                        Email = i.Email,
                                        OverlayDate = i.OverlayDate,
                                        Width = i.Width,
                                        Height = i.Height,
                                        FileId = fil.Id,
                                        OverlayType = i.OverlayType,
                                        AssigneeId = assignee?.Id, // Safely retrieves the Id if assignee is not null, otherwise null
                                        IsChecked = i.IsChecked,
                                        IsMultilines = i.IsMultilines,
                                        IsRequired = i.IsRequired,
                                        PositionX = i.PositionX,
                                        PositionY = i.PositionY

                                    };
                                    // New overlays are attached through the file's Overlays
                                    // collection, which was replaced with an empty list above, and
                                    // are inserted by the final save.
                                    fil.Overlays.Add(obj);
                                }
                            }

                            if (oldOverlays.Count > 0)
                            {
                                _dbContext.Overlays.RemoveRange(oldOverlays);
                            }
                            oldOverlays = null;
                        }
                        else
                        {
                            var overlays = await _dbContext.Overlays
                                             .Where(o => o.FileId == fil.Id)
                                             .ToListAsync();
                            // Both a null and an empty overlay list end here, clearing every
                            // overlay of the file.
                            _dbContext.RemoveRange(overlays);
                        }

                    }
                }

                // Settings are upserted. The first row for the document is edited if present,
                // otherwise a new row is added. updateDocument.DocumentSetting must not be null,
                // or the exception is caught and reported as 500.
                var docSetting = _dbContext.DocumentSettings.FirstOrDefault(d => d.DocumentId == doc.Id);
                if (docSetting != null)
                {
                    docSetting.StatusNotificationMedium = updateDocument.DocumentSetting.StatusNotificationMedium;
                    docSetting.ChatNotificationMedium = updateDocument.DocumentSetting.ChatNotificationMedium;
                    docSetting.AddAttachment = updateDocument.DocumentSetting.addAttachment;
                    docSetting.SignatureDelegation = updateDocument.DocumentSetting.signatureDelegation;
                    docSetting.expireAfter = updateDocument.DocumentSetting.expireAfter;
                    docSetting.ReminderInterval = updateDocument.DocumentSetting.ReminderInterval;
                    docSetting.ReminderMedium = updateDocument.DocumentSetting.ReminderMedium;
                    docSetting.DocumentShare = updateDocument.DocumentSetting.documentShare;
                    docSetting.DownloadAttachment = updateDocument.DocumentSetting.downloadAttachment;
                    docSetting.DownloadUnsignedDocument = updateDocument.DocumentSetting.downloadUnsignedDocument;
                    docSetting.ReminderInterval = updateDocument.DocumentSetting.ReminderInterval;
                }
                else
                {
                    docSetting = new DocumentSetting()
                    {
                        StatusNotificationMedium = updateDocument.DocumentSetting.StatusNotificationMedium,
                        ChatNotificationMedium = updateDocument.DocumentSetting.ChatNotificationMedium,
                        AddAttachment = updateDocument.DocumentSetting.addAttachment,
                        SignatureDelegation = updateDocument.DocumentSetting.signatureDelegation,
                        expireAfter = updateDocument.DocumentSetting.expireAfter,
                        ReminderInterval = updateDocument.DocumentSetting.ReminderInterval,
                        ReminderMedium = updateDocument.DocumentSetting.ReminderMedium,
                        DocumentShare = updateDocument.DocumentSetting.documentShare,
                        DownloadAttachment = updateDocument.DocumentSetting.downloadAttachment,
                        DownloadUnsignedDocument = updateDocument.DocumentSetting.downloadUnsignedDocument
                    };
                    docSetting.ReminderInterval = updateDocument.DocumentSetting.ReminderInterval;
                    // The new settings row is tied to the document by setting DocumentId directly.
                    docSetting.DocumentId = doc.Id;
                    _dbContext.DocumentSettings.Add(docSetting);
                }
                // The video is uploaded only when one is sent. Its path is stored only on a 200
                // result, and any other status keeps the previous value without failing the
                // update.
                if (updateDocument.AttachmentVideo != null)
                {
                    // The configured value under this key is passed to the upload service as the
                    // destination argument.
                    var attachmentFile = _configuration["Attachments:Attachments"];
                    var fileResult = await _uploadFileService.UploadFile(attachmentFile, updateDocument.AttachmentVideo, null);
                    if (fileResult.StatusCode == 200)
                    {
                        doc.AttachmentVideo = fileResult.FilePath;
                    }
                }
                // These fields are overwritten unconditionally, so a null in the request clears
                // the stored value.
                doc.AttachmentLink = updateDocument.AttachmentLink;
                doc.CustomLink = updateDocument.CustomLink;
                doc.EmailMessage = updateDocument.EmailMessage;
                // The update timestamp is recorded in UTC, like the activity CreatedAt values.
                doc.UpdatedAd = DateTime.UtcNow;
                doc.whome = updateDocument.whome;
                doc.EmailSubject = updateDocument.EmailSubject;
                doc.SendingOption = updateDocument.SendingOption;
                doc.Type = updateDocument.Type;
                doc.Authorization = updateDocument.Authorization;
                _dbContext.Documents.Update(doc);
                // This last save writes the new files, overlays, settings and document fields. The
                // commit then makes every earlier save in this method durable at once.
                await _dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = doc.Type == DocumentType.Document ? "Document updated successfully." : "Template updated successfully."

                };
            }
            catch (Exception ex)
            {
                // Any exception, including one from a later step such as a missing
                // DocumentSetting, undoes every save made earlier in this method.
                await transaction.RollbackAsync();
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }
    }
}
