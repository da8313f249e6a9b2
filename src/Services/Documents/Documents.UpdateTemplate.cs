/*
 * Applies an edit request to an existing document or template inside one database transaction and
 * reports the outcome as a ResponseType status code and message. Assignees are synced first: those
 * missing from the request are deleted with their overlays, new ones are inserted, and matching
 * ones are overwritten, each logged as an activity. Each file and its overlays are then synced,
 * with overlays linked to assignees by label, so the assignee changes must be saved before the
 * file loop runs. Settings are upserted, an optional attachment video is uploaded, scalar fields
 * are copied, and a history entry is added before the final save and commit.
 */
using CsvHelper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Documents;
using AutoMapper;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore.Storage;
using Hangfire;
using e_signature_dotnet.src.DTO.Overlay;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using e_signature_dotnet.src.Models;
using Microsoft.AspNetCore.Http.HttpResults;
using Newtonsoft.Json.Linq;
using Google.Api.Gax;
using Microsoft.AspNetCore.Http;
using static System.Net.Mime.MediaTypeNames;
using e_signature_dotnet.src.Services.Documents;
using e_signature_dotnet.src.Configurations.Enums;
using Microsoft.Extensions.Options;
using AutoMapper.QueryableExtensions;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        public async Task<ResponseType> UpdateTemplateAsync(TemplateUpdateDto updateDocument, int CurrentUser, string Ip)
        {

            // The transaction spans several SaveChangesAsync calls, so the intermediate saves
            // below can still be undone by a rollback on any early return or exception.
            using var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                // IgnoreQueryFilters lets the lookup find documents that global query filters
                // would hide. Only Assignees are eagerly loaded, so doc.Files may be unloaded
                // here.
                var doc = await _dbContext.Documents.Include(xx => xx.Assignees).IgnoreQueryFilters().FirstOrDefaultAsync(x => x.Id == updateDocument.DocumentId);

                if (doc == null)
                {
                    // Nothing has been written yet, but the rollback still closes the open
                    // transaction before returning.
                    await transaction.RollbackAsync();
                    return new ResponseType { StatusCode = 404, Message = "No document found with the provided id." };
                }

                // The user is taken from the JWT and is used for UpdatedById and the history
                // entry. Activities use the CurrentUser parameter instead.
                var userId = _jwtToken.ExtractUserId();

                // Get the current user ID who is logged in by the JWT token

                var user = await _dbContext.Users.FindAsync(userId);


                // Validate each of the assignees
                #region

                // Update Assignee
                var assigneeList = updateDocument.Assignees;
                // The loop runs over a copied list, so removing assignees from the context cannot
                // alter the collection being enumerated.
                var PrevAssignee = doc.Assignees.ToList();
                foreach (var prevAssign in PrevAssignee)
                {
                    // An existing assignee is deleted when no entry in the request carries its id,
                    // and its overlays are deleted first. An empty request list removes every
                    // assignee of the document.
                    if (!assigneeList.Any(e => e.id == prevAssign.Id))
                    {
                        int assigneeId = prevAssign.Id;
                        List<Overlay> overlaysToRemove = await _dbContext.Overlays.Where(o => o.AssigneeId == prevAssign.Id).ToListAsync();
                        // Remove the overlays associated with the assignee
                        _dbContext.Overlays.RemoveRange(overlaysToRemove);
                        // Remove the assignee
                        _dbContext.Assignees.Remove(prevAssign);
                        assigneeList.RemoveAll(e => assigneeId == e.id);
                    }
                }

                // The deletions are saved now because the label lookups below query the database.
                // Unsaved removals would still be returned there and could be linked to overlays.
                await _dbContext.SaveChangesAsync();

                // Process the assignees in the Assignees DTO
                var senderorreciverlst = assigneeList.Skip(1);
                // Skip(1) leaves the first request entry out of inserts and updates, although its
                // id still protected it from deletion above. For example, with [A(id 3), B(no id),
                // C(id 9)], A stays unchanged, B is inserted and C is updated.
                foreach (var item in senderorreciverlst)
                {



                    // Check if the assignee already exists in the document
                    if (item.id == null)
                    {
                        // Add the assignee to the document
                        var insertAssignee = new Assignee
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
                            FilePassword = string.IsNullOrEmpty(item.FilePassword) ? null : item.FilePassword,
                            SenderOrReciver = item.SenderOrReciver,
                            Title = item.Title,
                            Color = item.Color,
                            DocumentId = updateDocument.DocumentId,
                            Label = item.Label
                        };

                        // A null id marks a new assignee. A blank FilePassword is stored as null.
                        _dbContext.Assignees.Add(insertAssignee);
                        // Saving immediately lets the database assign insertAssignee.Id, which the
                        // activity's AssignTo needs. It also makes the new label visible to the
                        // overlay lookups later on.
                        await _dbContext.SaveChangesAsync();


                        // Add an activity for the new Assignee
                        var act = new Activity
                        {
                            IpAddress = Ip,
                            DocumentId = doc.Id,
                            Type = ActivityType.Assigned,
                            PerformBy = CurrentUser,
                            AssignTo = insertAssignee.Id,
                            CreatedAt = DateTime.UtcNow
                        };

                        _dbContext.Activities.Add(act);
                    }
                    else
                    {
                        // The id must also belong to this document. If it does not match, the
                        // entry is skipped with no error and no activity.
                        var existingAssignee = await _dbContext.Assignees.FirstOrDefaultAsync(a => a.Id == item.id && a.DocumentId == doc.Id);

                        // Assignee exists, update the authorization
                        if (existingAssignee != null)
                        {


                            // Every field is overwritten from the request, including FilePassword,
                            // which here is not normalised from blank to null as it is for new
                            // assignees.
                            existingAssignee.Authorization = item.Authorization;
                            existingAssignee.Salutation = item.Salutation;
                            existingAssignee.VerificationNumber = item.VerificationNumber;
                            existingAssignee.countryCode = item.CountryCode;
                            existingAssignee.FirstName = item.FirstName;
                            existingAssignee.LastName = item.LastName;
                            existingAssignee.Email = item.Email;
                            existingAssignee.AttachmentText = item.AttachmentText;
                            existingAssignee.Indexing = item.Indexing;
                            existingAssignee.FilePassword = item.FilePassword;
                            existingAssignee.SenderOrReciver = item.SenderOrReciver;
                            existingAssignee.Title = item.Title;
                            existingAssignee.Color = item.Color;
                            existingAssignee.Label = item.Label;
                            var act = new Activity
                            {
                                IpAddress = Ip,
                                DocumentId = doc.Id,
                                Type = ActivityType.Edited,
                                PerformBy = CurrentUser,
                                AssignTo = existingAssignee.Id,
                                CreatedAt = DateTime.UtcNow
                            };

                            // Each updated assignee gets an Edited activity, even when the
                            // submitted values equal the stored ones.
                            _dbContext.Activities.Add(act);

                            // Update marks the whole entity as modified, so every column is
                            // written on the next save.
                            _dbContext.Assignees.Update(existingAssignee);


                        }
                    }
                }

                // This save persists the updates and activities, so that label lookups in the file
                // loop see the current labels.
                await _dbContext.SaveChangesAsync();
                #endregion





                // Each file entry is matched by id within this document. An id that is missing or
                // belongs to another document is treated as a new file.
                foreach (var item in updateDocument.Files)
                {

                    // The lookup is scoped to doc.Id, so an id from another document creates a new
                    // file rather than editing that one.
                    var Fil = await _dbContext.Files.FirstOrDefaultAsync(f => f.Id == item.Id && f.DocumentId == doc.Id);

                    if (Fil == null)
                    {
                        // The new file and its overlays are not saved here. They are attached to
                        // doc.Files and inserted by the final SaveChangesAsync.
                        var newFile = new e_signature_dotnet.Models.File();

                        // Add a new file
                        newFile.Overlays = new List<Overlay>();

                        newFile.Title = item.Title;
                        newFile.DocumentId = doc.Id;

                        // New overlays are only added when the request sends a non-null list; a
                        // null list creates the file with none.
                        if (item.Overlays != null)
                        {
                            foreach (var overlay in item.Overlays)
                            {


                                // newFile has no database id yet, so the overlay is tied to the
                                // file by being added to newFile.Overlays, which sets the key when
                                // saved.
                                var addoverlay = new Overlay
                                {
                                    PageNo = overlay.PageNo,
                                    IsRequired = overlay.IsRequired,
                                    IsMultilines = overlay.IsMultilines,
                                    IsChecked = overlay.IsChecked,
                                    FileId = newFile.Id,
                                    Email = overlay.Email,
                                    OverlayType = overlay.OverlayType,
                                    PositionX = overlay.PositionX,
                                    PositionY = overlay.PositionY,
                                    TextDescription = overlay.TextDescription,
                                    Width = overlay.Width,
                                    Height = overlay.Height,
                                    OverlayDate = overlay.OverlayDate,
                                    AssigneeId = (await _dbContext.Assignees.FirstOrDefaultAsync(u => u.Label == overlay.Label && u.DocumentId == doc.Id))?.Id
                                };

                                // The overlay's AssigneeId comes from the first assignee in this
                                // document whose Label equals the overlay label, or null when none
                                // matches.
                                newFile.Overlays.Add(addoverlay);
                            }
                        }

                        // The Uploaded activity has no AssignTo because it records the file, not
                        // an assignee.
                        var insertact = new Activity
                        {
                            IpAddress = Ip,
                            DocumentId = doc.Id,
                            Type = ActivityType.Uploaded,
                            PerformBy = CurrentUser,
                            CreatedAt = DateTime.UtcNow
                        };

                        _dbContext.Activities.Add(insertact);

                        // Files was not included in the query, so the collection is created if
                        // null before the new file is attached.
                        doc.Files ??= new List<e_signature_dotnet.Models.File>();
                        doc.Files.Add(newFile);
                    }
                    else
                    {
                        // Update title, size and overlays in existing file
                        Fil.Title = item.Title;
                        // Existing files also take Size from the request, which new files do not.
                        Fil.Size = item.Size;
                        // The fresh list only collects overlays newly created in this request, so
                        // that they are inserted through the file's navigation.
                        Fil.Overlays = new List<Overlay>();


                        // With a non-empty overlay list, the stored overlays are reconciled
                        // against it. An empty or null list takes the else branch and deletes them
                        // all.
                        if (item.Overlays != null && item.Overlays.Count > 0)
                        {

                            // Every overlay whose id appears in the request is struck from this
                            // list, and what remains is deleted at the end. For example, stored
                            // ids 5, 6 and 7 with a request holding 5, 7 and one new overlay
                            // delete 6, update 5 and 7, and insert one.
                            var oldOverlays = await _dbContext.Overlays.Where(o => o.FileId == Fil.Id).ToListAsync();
                            // Update the overlays in the file

                            foreach (var i in item.Overlays)
                            {


                                if (i.id.HasValue)
                                {
                                    oldOverlays.RemoveAll(o => o.Id == i.id);

                                    // The overlay is looked up by id and by this file, and then
                                    // every field is overwritten from the request.
                                    Overlay overlay = await _dbContext.Overlays.FirstOrDefaultAsync(o => o.Id == i.id && o.FileId == Fil.Id);


                                    overlay!.TextDescription = i.TextDescription;
                                    overlay!.PageNo = i.PageNo;
                                    overlay!.Email = i.Email;
                                    overlay!.OverlayDate = i.OverlayDate;
                                    overlay!.Width = i.Width;
                                    overlay!.Height = i.Height;
                                    overlay!.FileId = Fil.Id;
                                    overlay!.OverlayType = i.OverlayType;
                                    overlay!.IsChecked = i.IsChecked;
                                    overlay!.PositionX = i.PositionX;
                                    overlay!.PositionY = i.PositionY;
                                    // The assignee is re-resolved by label, so renaming an
                                    // assignee's label changes which overlays link to it.
                                    overlay!.AssigneeId = (await _dbContext.Assignees.FirstOrDefaultAsync(u => u.Label == i.Label && u.DocumentId == doc.Id))?.Id;
                                    overlay!.IsRequired = i.IsRequired;
                                    overlay!.IsMultilines = i.IsMultilines;
                                    overlay!.Label = i.Label;


                                }
                                else
                                {
                                    // An overlay without an id is new. Creating it requires a
                                    // GuestUser role to exist, and otherwise the whole update,
                                    // including the assignee changes already saved, is rolled back
                                    // with a 404.
                                    var role = await _dbContext.UserRole.Where(ur => ur.Name == "GuestUser").FirstOrDefaultAsync();

                                    if (role == null)
                                    {
                                        await transaction.RollbackAsync();
                                        return new ResponseType
                                        {
                                            StatusCode = 404,
                                            Message = "No such role has been created on the server, Please contact your service provider."
                                        };
                                    }

                                    // The assignee is matched by label within the document.
                                    // AssigneeId stays null when no label matches.
                                    Assignee assignee = await _dbContext.Assignees.FirstOrDefaultAsync(u => u.Label == i.Label && u.DocumentId == doc.Id);

                                    var overlayadd = new Overlay
                                    {
                                        TextDescription = i.TextDescription,
                                        PageNo = i.PageNo,
                                        Email = i.Email,
                                        OverlayDate = i.OverlayDate,
                                        Width = i.Width,
                                        Height = i.Height,
                                        FileId = Fil.Id,
                                        OverlayType = i.OverlayType,
                                        AssigneeId = assignee?.Id,
                                        IsChecked = i.IsChecked,
                                        IsMultilines = i.IsMultilines,
                                        IsRequired = i.IsRequired,
                                        PositionX = i.PositionX,
                                        PositionY = i.PositionY,
                                        Label = i.Label
                                    };

                                    Fil.Overlays.Add(overlayadd);
                                }


                            }

                            // The overlays left in this list had no matching id in the request, so
                            // they are deleted.
                            if (oldOverlays.Count > 0)
                            {
                                _dbContext.Overlays.RemoveRange(oldOverlays);
                            }


                        }
                        else
                        {
                            // With no overlays in the request, every overlay of the file is loaded
                            // and deleted.
                            var msg = await _dbContext.Overlays.Where(o => o.FileId == Fil.Id).ToListAsync();


                            _dbContext.RemoveRange(msg);
                        }



                    }
                }

                // Update document settings
                var findSettings = _dbContext.DocumentSettings.FirstOrDefault(d => d.DocumentId == doc.Id);

                // Settings are upserted: an existing row for the document is overwritten, and
                // otherwise a new one is created and linked by DocumentId.
                if (findSettings != null)
                {
                    findSettings.StatusNotificationMedium = updateDocument.DocumentSetting.StatusNotificationMedium;
                    findSettings.ChatNotificationMedium = updateDocument.DocumentSetting.ChatNotificationMedium;
                    findSettings.AddAttachment = updateDocument.DocumentSetting.addAttachment;
                    findSettings.SignatureDelegation = updateDocument.DocumentSetting.signatureDelegation;
                    findSettings.expireAfter = updateDocument.DocumentSetting.expireAfter;
                    findSettings.ReminderInterval = updateDocument.DocumentSetting.ReminderInterval;
                    findSettings.ReminderMedium = updateDocument.DocumentSetting.ReminderMedium;
                    findSettings.DocumentShare = updateDocument.DocumentSetting.documentShare;
                    findSettings.DownloadAttachment = updateDocument.DocumentSetting.downloadAttachment;
                    findSettings.DownloadUnsignedDocument = updateDocument.DocumentSetting.downloadUnsignedDocument;
                    findSettings.ReminderInterval = updateDocument.DocumentSetting.ReminderInterval;
                }
                else
                {
                    var documentSetting = new DocumentSetting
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

                    documentSetting.ReminderInterval = updateDocument.DocumentSetting.ReminderInterval;
                    documentSetting.DocumentId = doc.Id;
                    _dbContext.DocumentSettings.Add(documentSetting);
                }



                // The video is uploaded only when one is sent. A non-200 upload result keeps the
                // previous AttachmentVideo and the update continues without error.
                if (updateDocument.AttachmentVideo != null)
                {
                    // The upload target path is read from the Attachments:Attachments
                    // configuration key.
                    var file_path = _configuration["Attachments:Attachments"];

                    var res = await _uploadFileService.UploadFile(file_path, updateDocument.AttachmentVideo, null);

                    if (res.StatusCode == 200)
                    {
                        doc.AttachmentVideo = res.FilePath;
                    }
                }

                

                    // These fields are copied as given, so a null in the request overwrites the
                    // stored value.
                    doc.AttachmentLink = updateDocument.AttachmentLink;
                    doc.EmailMessage =  updateDocument.EmailMessage;
                    doc.UpdatedAd = DateTime.UtcNow;
                    doc.Title = updateDocument.Title;
                    doc.whome = updateDocument.whome;
                    doc.CustomLink = updateDocument.CustomLink;
                    doc.EmailSubject = updateDocument.EmailSubject;
                    doc.SendingOption = updateDocument.SendingOption;
                    doc.Type = updateDocument.Type;
                    // This uses the user loaded from the JWT id, not the CurrentUser parameter.
                    doc.UpdatedById = user.Id;
                


                _dbContext.Documents.Update(doc);

                // The message holds HTML markup, so the names and title are HTML-encoded. The
                // plain Name field is stored as-is.
                var doctry = new src.Models.DocumentHistory
                {
                    DocumentId = doc.Id,
                    Name = $"{user.FirstName} {user.LastName}",
                    status = src.Configurations.Enums.DocumentHistoryStatus.Edited,
                    message = $"<b>{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has modified the template <b>{System.Net.WebUtility.HtmlEncode(doc.Title)}</b>",
                    CreatedAt = DateTime.UtcNow
                };

                _dbContext.DocumentHistories.Add(doctry);

                // One save persists the new files and overlays, the overlay edits and deletions,
                // the settings, the document fields and the history entry. Committing then makes
                // all of the intermediate saves permanent.
                await _dbContext.SaveChangesAsync();

                await transaction.CommitAsync();
                // A document Type of 0 reports a document update, and any other value reports a
                // template update.
                return new ResponseType { StatusCode = 200, Message = doc.Type == 0 ? "Document updated successfully." : "Template updated successfully." };


            }
            catch (Exception ex)
            {
                // Any exception rolls back every save made in the transaction and returns 500 with
                // the exception message.
                await transaction.RollbackAsync();
                return new ResponseType { StatusCode = 500, Message = ex.Message };
            }
        }
    }
}
