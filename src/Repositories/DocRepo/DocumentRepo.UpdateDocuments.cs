/*
 * Updates an existing document or template inside one database transaction. It first reconciles
 * the document's assignees against the request, then its files and their overlays, then its
 * settings, an optional uploaded video and the document's own fields. Assignees are saved before
 * files are handled, so overlay email lookups can find assignees added in the same call. Every
 * intermediate SaveChangesAsync runs inside the transaction, so a thrown exception rolls back all
 * database writes and returns a 500 response. A missing document returns 404, and a completed run
 * returns 200.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using e_signature_dotnet.Configurations;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO.Documents;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Utils; // For ResponseType and other response models
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace e_signature_dotnet.Repositories.DocRepo
{
    public partial class DocumentRepo : IDocumentRepo
    {

        /// <summary>
        /// currentUser and Ip are used only to stamp the Activity rows written below. Nothing here
        /// compares the acting user with the document's owner.
        /// </summary>
        public async Task<ResponseType> UpdateDocumentsAsync(DocumentUpdateDto docDto, int currentUser, string Ip)
        {
            var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                // Query filters are ignored, so a document they would normally hide can still be
                // updated. The entity is read untracked, and Update attaches it at the end.
                var doc = await _dbContext.Documents.IgnoreQueryFilters().AsNoTracking().FirstOrDefaultAsync(x => x.Id == docDto.DocumentId);
                if (doc == null)
                {
                    // Nothing has been written yet at this point; the rollback only ends the open
                    // transaction before the 404 is returned.
                    await transaction.RollbackAsync();
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No document found with the provided id."
                    };
                }
                var assignees = docDto.Assignees;
                var deleted = await _dbContext.Assignees
                    .Where(query => query.DocumentId == doc.Id)
                    .ToListAsync();
            
                // An existing assignee is deleted when no request entry from the second one on has
                // the same email, ignoring case. Example: request emails [A, B, C] and stored
                // emails B and D give D deleted, B kept and C added below. A is also deleted if it
                // is stored, because the first entry is never matched. A null list deletes
                // nothing, while a one-entry list deletes every assignee.
                var assigneesToDelete = deleted.Where(a => docDto.Assignees != null && !docDto.Assignees.Skip(1).Any(update => update.Email.ToLower() == a.Email.ToLower())).ToList();

                var assigneeIdsToRemove = assigneesToDelete.Select(a => a.Id).ToList();

                // Overlays pointing at the removed assignees are deleted in the same save, so no
                // overlay is left referencing a deleted assignee.
                var overlaysToDelete = await _dbContext.Overlays
                    .Where(overlay => overlay.AssigneeId.HasValue && assigneeIdsToRemove.Contains(overlay.AssigneeId.Value))
                    .ToListAsync();
                _dbContext.Overlays.RemoveRange(overlaysToDelete);
                _dbContext.Assignees.RemoveRange(assigneesToDelete);
                // The removals are flushed inside the transaction before the lookups and inserts
                // below run against the assignee table.
                await _dbContext.SaveChangesAsync();

                // At least two entries are needed because the first entry is always skipped. With
                // exactly one entry, the step above has already removed every assignee and nothing
                // is written back.
                if (assignees != null && assignees.Count > 1)
                {
                    var assigneeIds = assignees.Skip(1)
                                .Where(a => a.id.HasValue)
                                .Select(a => a.id)
                                .ToList();
                    var existingAssigneesDict = await _dbContext.Assignees
                        .Where(a => assigneeIds.Contains(a.Id))
                        .ToDictionaryAsync(a => a.Id);

                    var guestRole = await _dbContext.UserRole
                        .FirstOrDefaultAsync(ur => ur.Name == "GuestUser");

                    var newAssignees = new List<Assignee>();
                    var updatedAssignees = new List<Assignee>();
                    var activityLog = new List<Activity>();
                    foreach (var assigneeDto in assignees.Skip(1))
                    {
                        // An entry without an id is a new assignee. An empty FilePassword is
                        // stored as null.
                        if (!assigneeDto.id.HasValue)
                        {
                            var newAssignee = new Assignee
                            {
                                Authorization = assigneeDto.Authorization,
                                Salutation = assigneeDto.Salutation,
                                VerificationNumber = assigneeDto.VerificationNumber,
                                countryCode = assigneeDto.CountryCode,
                                FirstName = assigneeDto.FirstName,
                                LastName = assigneeDto.LastName,
                                Email = assigneeDto.Email,
                                AttachmentText = assigneeDto.AttachmentText,
                                Indexing = assigneeDto.Indexing,
                                FilePassword = !string.IsNullOrEmpty(assigneeDto.FilePassword) ? assigneeDto.FilePassword : null,
                                SenderOrReciver = assigneeDto.SenderOrReciver,
                                Title = assigneeDto.Title,
                                Color = assigneeDto.Color,
                                DocumentId = docDto.DocumentId
                            };
                            // The new row is saved at once so that its database-generated Id
                            // exists before the Activity's AssignTo is set.
                            await _dbContext.Assignees.AddAsync(newAssignee);
                            await _dbContext.SaveChangesAsync();
                            activityLog.Add(new Activity
                            {
                                IpAddress = Ip,
                                DocumentId = doc.Id,
                                Type = ActivityType.Assigned,
                                PerformBy = currentUser,
                                AssignTo = newAssignee.Id,
                                CreatedAt = DateTime.UtcNow
                            });

                        }
                        else
                        {
                            // An id that doesn't exist, or that belongs to another document, is
                            // skipped without an error or an activity entry.
                            var existingAssignee = await _dbContext.Assignees.FindAsync(assigneeDto.id);
                            if (existingAssignee != null && existingAssignee.DocumentId == doc.Id)
                            {
                                existingAssignee.Authorization = assigneeDto.Authorization;
                                existingAssignee.Salutation = assigneeDto.Salutation;
                                existingAssignee.VerificationNumber = assigneeDto.VerificationNumber;
                                existingAssignee.countryCode = assigneeDto.CountryCode;
                                existingAssignee.FirstName = assigneeDto.FirstName;
                                existingAssignee.LastName = assigneeDto.LastName;
                                existingAssignee.Email = assigneeDto.Email;
                                existingAssignee.AttachmentText = assigneeDto.AttachmentText;
                                existingAssignee.Indexing = assigneeDto.Indexing;
                                // Unlike the new-assignee path, an empty password is copied
                                // exactly as sent rather than turned into null.
                                existingAssignee.FilePassword = assigneeDto.FilePassword;
                                existingAssignee.SenderOrReciver = assigneeDto.SenderOrReciver;
                                existingAssignee.Title = assigneeDto.Title;
                                existingAssignee.Color = assigneeDto.Color;
                                updatedAssignees.Add(existingAssignee);
                                activityLog.Add(new Activity
                                {
                                    IpAddress = Ip,
                                    DocumentId = doc.Id,
                                    Type = ActivityType.Edited,
                                    PerformBy = currentUser,
                                    AssignTo = existingAssignee.Id,
                                    CreatedAt = DateTime.UtcNow
                                });
                            }
                        }
                    }

                    if (newAssignees.Count > 0)
                    {
                        await _dbContext.Assignees.AddRangeAsync(newAssignees);
                    }

                    if (updatedAssignees.Count > 0)
                    {
                        // UpdateRange marks every property of these entities as modified, so the
                        // whole row is written.
                        _dbContext.Assignees.UpdateRange(updatedAssignees);
                    }

                    if (activityLog.Count > 0)
                    {
                        await _dbContext.Activities.AddRangeAsync(activityLog);
                    }
                    // This one save writes the field updates and the Assigned and Edited activity
                    // rows for this loop.
                    await _dbContext.SaveChangesAsync();
                }


                // Only files named in the request are touched. Files of the document that the
                // request leaves out are neither changed nor deleted.
                if (docDto.Files != null && docDto.Files.Count > 0)
                {
                    var fileIds = docDto.Files.Select(f => f.Id).ToList();


                    var files = await _dbContext.Files
                        .Where(f => fileIds.Contains(f.Id))
                        .ToListAsync();
                    foreach (var file in docDto.Files)
                    {
                        var oFile = await _dbContext.Files.FindAsync(file.Id);
                        // An unknown id, or one belonging to another document, is treated as a new
                        // file rather than reused. The new file is created with no Size.
                        if (oFile == null || oFile.DocumentId != doc.Id)
                        {
                            var newFile = new Models.File
                            {
                                Title = file.Title,
                                DocumentId = doc.Id,
                                Overlays = new List<Overlay>()
                            };
                            if (file.Overlays != null && file.Overlays.Count > 0)
                            {
                                // Each new overlay gets its AssigneeId from a query per overlay
                                // that matches this document's assignees by email. With no match,
                                // the value stays null.
                                newFile.Overlays = file.Overlays.Select(p => new Overlay
                                {
                                    PageNo = p.PageNo,
                                    IsRequired = p.IsRequired,
                                    IsMultilines = p.IsMultilines,
                                    IsChecked = p.IsChecked,
                                    Email = p.Email,
                                    OverlayType = p.OverlayType,
                                    PositionX = p.PositionX,
                                    PositionY = p.PositionY,
                                    TextDescription = p.TextDescription,
                                    Width = p.Width,
                                    Height = p.Height,
                                    OverlayDate = p.OverlayDate,
                                    AssigneeId = _dbContext.Assignees.FirstOrDefault(u => u.Email == p.Email && u.DocumentId == doc.Id)?.Id,
                                }).ToList();
                            }
                            _dbContext.Files.Add(newFile);
                            // An upload activity names no assignee, so AssignTo is left unset.
                            var activityLog = new Activity
                            {
                                IpAddress = Ip,
                                DocumentId = doc.Id,
                                Type = ActivityType.Uploaded,
                                PerformBy = currentUser,
                                CreatedAt = DateTime.UtcNow
                            };
                            _dbContext.Activities.Add(activityLog);
                            // The new file is complete at this point, so the update path below is
                            // skipped for it.
                            continue;

                        }
                        oFile.Title = file.Title;
                        oFile.Size = file.Size;
                        // The collection is replaced with an empty list that gathers only the
                        // overlays this request adds without an id.
                        oFile.Overlays = new List<Overlay>();
                        if (file.Overlays != null && file.Overlays.Count > 0)
                        {
                            var overlay = await _dbContext.Overlays
                                .Where(o => o.FileId == oFile.Id)
                                .ToListAsync();

                            // This is a working copy of the file's stored overlays. Each one the
                            // request names by id is struck from it, and whatever remains is
                            // deleted after the loop. Example: stored overlays 1, 2 and 3, with a
                            // request holding ids 1 and 3 plus one without an id, update 1 and 3,
                            // add one overlay and delete 2.
                            var existingOverlaysDict = overlay.ToList();
                            foreach (var fileOverlay in file.Overlays)
                            {
                                if (fileOverlay.id.HasValue)
                                {
                                    existingOverlaysDict.RemoveAll(o => o.Id == fileOverlay.id);
                                    var existingOverlay = await _dbContext.Overlays.FindAsync(fileOverlay.id);

                                    // An overlay is updated only when its current file belongs to
                                    // this document. Because its FileId is then set to this file,
                                    // an overlay can move here from another file of the same
                                    // document. IsChecked and OverlayDate are not copied on
                                    // update.
                                    if (existingOverlay != null && await _dbContext.Files.AnyAsync(f => f.Id == existingOverlay.FileId && f.DocumentId == doc.Id))
                                    {
                                        existingOverlay.TextDescription = fileOverlay.TextDescription;
                                        existingOverlay.PageNo = fileOverlay.PageNo;
                                        existingOverlay.Email = fileOverlay.Email;
                                        existingOverlay.Width = fileOverlay.Width;
                                        existingOverlay.Height = fileOverlay.Height;
                                        existingOverlay.FileId = oFile.Id;
                                        existingOverlay.OverlayType = fileOverlay.OverlayType;
                                        existingOverlay.PositionX = fileOverlay.PositionX;
                                        existingOverlay.PositionY = fileOverlay.PositionY;
                                        // The assignee link is recomputed from the email on every
                                        // update, so changing an overlay's email also moves it to
                                        // the matching assignee or clears the link.
                                        existingOverlay.AssigneeId = (await _dbContext.Assignees.FirstOrDefaultAsync(u => u.Email == fileOverlay.Email && u.DocumentId == doc.Id))?.Id;
                                        existingOverlay.IsRequired = fileOverlay.IsRequired;
                                        existingOverlay.IsMultilines = fileOverlay.IsMultilines;
                                    }
                                }
                                else
                                {
                                    var assignee = await _dbContext.Assignees
                                        .FirstOrDefaultAsync(u => u.Email == fileOverlay.Email && u.DocumentId == doc.Id);

                                    oFile.Overlays.Add(new Overlay
                                    {
                                        TextDescription = fileOverlay.TextDescription,
                                        PageNo = fileOverlay.PageNo,
                                        Email = fileOverlay.Email,
                                        OverlayDate = fileOverlay.OverlayDate,
                                        Width = fileOverlay.Width,
                                        Height = fileOverlay.Height,
                                        FileId = oFile.Id,
                                        OverlayType = fileOverlay.OverlayType,
                                        AssigneeId = assignee?.Id,
                                        IsChecked = fileOverlay.IsChecked,
                                        IsMultilines = fileOverlay.IsMultilines,
                                        IsRequired = fileOverlay.IsRequired,
                                        PositionX = fileOverlay.PositionX,
                                        PositionY = fileOverlay.PositionY,
                                    });
                                }
                            }
                            // The overlays the request no longer names by id are deleted here.
                            if (existingOverlaysDict.Count > 0) _dbContext.Overlays.RemoveRange(existingOverlaysDict);
                        }
                        else
                        {
                            // A file sent with an empty or null overlay list loses all of its
                            // stored overlays.
                            var overlay = await _dbContext.Overlays
                                .Where(o => o.FileId == oFile.Id)
                                .ToListAsync();
                            var existingOverlay = overlay.ToList();
                            _dbContext.RemoveRange(existingOverlay);
                        }

                    }
                    // One save covers all new files, file edits, overlay changes and upload
                    // activities from this loop.
                    await _dbContext.SaveChangesAsync();
                }

                // Setting changes are only tracked here and are written by the final
                // SaveChangesAsync. With no setting in the request, an existing row stays as it is
                // and none is created.
                var setting = _dbContext.DocumentSettings.FirstOrDefault(d => d.DocumentId == doc.Id);
                if (setting != null)
                {
                    if (docDto.DocumentSetting != null)
                    {
                        setting.StatusNotificationMedium = docDto.DocumentSetting.StatusNotificationMedium;
                        setting.ChatNotificationMedium = docDto.DocumentSetting.ChatNotificationMedium;
                        setting.AddAttachment = docDto.DocumentSetting.addAttachment;
                        setting.SignatureDelegation = docDto.DocumentSetting.signatureDelegation;
                        setting.expireAfter = docDto.DocumentSetting.expireAfter;
                        setting.ReminderInterval = docDto.DocumentSetting.ReminderInterval;
                        setting.ReminderMedium = docDto.DocumentSetting.ReminderMedium;
                        setting.DocumentShare = docDto.DocumentSetting.documentShare;
                        setting.DownloadAttachment = docDto.DocumentSetting.downloadAttachment;
                        setting.DownloadUnsignedDocument = docDto.DocumentSetting.downloadUnsignedDocument;
                        setting.ReminderInterval = docDto.DocumentSetting.ReminderInterval;
                    }

                }
                else
                {
                    if (docDto.DocumentSetting != null)
                    {
                        setting = new DocumentSetting
                        {
                            StatusNotificationMedium = docDto.DocumentSetting.StatusNotificationMedium,
                            ChatNotificationMedium = docDto.DocumentSetting.ChatNotificationMedium,
                            AddAttachment = docDto.DocumentSetting.addAttachment,
                            SignatureDelegation = docDto.DocumentSetting.signatureDelegation,
                            expireAfter = docDto.DocumentSetting.expireAfter,
                            ReminderInterval = docDto.DocumentSetting.ReminderInterval,
                            ReminderMedium = docDto.DocumentSetting.ReminderMedium,
                            DocumentShare = docDto.DocumentSetting.documentShare,
                            DownloadAttachment = docDto.DocumentSetting.downloadAttachment,
                            DownloadUnsignedDocument = docDto.DocumentSetting.downloadUnsignedDocument
                        };
                        setting.ReminderInterval = docDto.DocumentSetting.ReminderInterval;
                    }
                    // setting is non-null here only when it was just built from the request,
                    // because no stored row existed.
                    if (setting != null)
                    {
                        setting.DocumentId = doc.Id;
                        _dbContext.DocumentSettings.Add(setting);
                    }
                }

                if (docDto.AttachmentVideo != null)
                {
                    // The storage location comes from the Attachments:Attachments configuration
                    // key. An upload status other than 200 keeps the previous video path and does
                    // not fail the update.
                    var pdfFilePath = _configuration["Attachments:Attachments"];
                    var shortFilePath = await _uploadFileService.UploadFile(pdfFilePath, docDto.AttachmentVideo, null);

                    if (shortFilePath.StatusCode == 200)
                    {
                        doc.AttachmentVideo = shortFilePath.FilePath;
                    }

                }

                // These document fields are overwritten from the request as sent, including null
                // values.
                doc.AttachmentLink = docDto.AttachmentLink;
                doc.CustomLink = docDto.CustomLink;
                doc.EmailMessage = docDto.EmailMessage;
                doc.UpdatedAd = DateTime.UtcNow;
                doc.whome = docDto.whome;
                doc.EmailSubject = docDto.EmailSubject;
                doc.SendingOption = docDto.SendingOption;
                doc.Type = docDto.Type;
                doc.Authorization = docDto.Authorization;
                // The document was loaded untracked, so Update attaches it and marks every column
                // modified. The save then also writes the pending setting changes.
                _dbContext.Documents.Update(doc);
                await _dbContext.SaveChangesAsync();
                // The commit happens only after the last save succeeds, which makes all earlier
                // saves permanent together.
                await transaction.CommitAsync();

                // The message is chosen from the Type just copied from the request, not from the
                // stored value.
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = doc.Type == DocumentType.Document ? "Document updated successfully." : "Template updated successfully."
                };
            }
            catch (Exception ex)
            {
                // Rolling back undoes every intermediate save made in this call. The exception's
                // message is returned to the caller as the response text.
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
