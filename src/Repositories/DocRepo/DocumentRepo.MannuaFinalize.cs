/*
 * Creates a document from an uploaded file, stores the file under the user's default workspace,
 * saves the uploader and any extra assignees as recipients, then starts a signing request and
 * sends notifications. The content-context writes share one transaction, which is committed as
 * soon as the assignees are saved. The signing request, the notifications and the view refresh
 * therefore run after the commit, and the catch block does not roll them back. On success it
 * returns the document's row from document_details_view. Any failure is rethrown with an error
 * response attached to the exception.
 */
using CsvHelper.Configuration;
using e_signature_dotnet.Constants;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.FileDtos;
using e_signature_dotnet.src.Utils.Services.DocumentService;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace e_signature_dotnet.Repositories.DocRepo
{
    public partial class DocumentRepo : IDocumentRepo
    {
        public async Task<ResponseType> MannuaFinalize(MannuaFinalizeDto mannuaFinalizeDto,string ipAddress)
        {
            // Start a transaction
            using var transaction = await _contentContext.Database.BeginTransactionAsync();
            // Lets the catch block roll back only before the commit, because a committed
            // transaction cannot be rolled back.
            bool isCommitted = false;

            try
            {
                // If the user is not found, or has no default workspace, the later member accesses
                // throw, and that exception reaches the catch block like any other failure.
                var foundUser = await _signatureContext.Users.FindAsync(mannuaFinalizeDto.userId);
                var workspaceData = await _signatureContext.UserWorkspaces
                                                .Include(x => x.Workspace)
                                                .FirstOrDefaultAsync(x => x.UserId == foundUser.Id && x.IsDefault == true);
                var filePath = mannuaFinalizeDto.file.Name;
                string fileExtension = Path.GetExtension(filePath);
                Log.Information("context data is {@a1}", workspaceData);
                // For a user named Ann uploading "a.pdf", this gives "Ann_temp_" followed by 32
                // hex digits and then ".pdf", because the "N" format writes the GUID without
                // hyphens.
                string fileName = $"{foundUser.FirstName}_temp_{Guid.NewGuid():N}{fileExtension}";
                // The same string is saved as the document's Path and passed as the storage key
                // for the upload.
                var fileStoragePath = workspaceData.Workspace.Path + @"\temp\" + fileName;
                var newDocument = new Document
                {
                    DocumentName = fileName,
                    DocumentType = mannuaFinalizeDto.documentType,
                    Path = fileStoragePath,
                    UserWorkspaceId = workspaceData.Id,
                    CreatedBy = foundUser.Id,
                    CreatedDate = DateTime.Now,
                    Version = 1,
                };
                var createdDocument = await _contentContext.Documents.AddAsync(newDocument);
                // Saving here makes the generated DocumentId available to the assignees further
                // down, while the row stays inside the open transaction.
                await _contentContext.SaveChangesAsync();
                // If the upload throws, the catch block rolls back the uncommitted document row.
                var fileUploadResponse = await _s3.UploadDocumentFilesAsync(mannuaFinalizeDto.file, fileStoragePath);

                Log.Information("createdDocument is not null");

                var docId = createdDocument.Entity.DocumentId;
                Log.Information("docId is {a1}", docId);
                // Continues only when the upload result carries an int in AdditionalData; any
                // other value leads to the throw below, which rolls back the transaction.
                if (fileUploadResponse.AdditionalData is int convertedDocumentLength)
                {
                    // The uploader is always the first entry, with OrderId 1, the Sign action and
                    // an Uploaded audit entry.
                    var assigneeList = new List<Assignee>
                    {
                    new Assignee
                    {
                        DocumentId = docId,
                        Email = foundUser.Email,
                        OrderId = 1,
                        Action = ActionConstants.Sign,
                        Status = AssigneeStatus.Pending,
                        AssigneeType = AssignRecipientConstants.IndividualRecipient,
                        Level = 1,
                         AuditTrail = new List<AuditTrail>
                        {
                            new AuditTrail()
                            {
                                AssigneeEmail = foundUser.Email,
                                AuditTrailAction = AuditTrailConstants.Uploaded,
                                AuditTrailIpAddress = ipAddress,
                            }
                        }
                    }
                    };
                    if (mannuaFinalizeDto.assignee != null)
                    {
                        var assignee = mannuaFinalizeDto.assignee;
                        foreach (var item in assignee)
                        {
                            // Caller-supplied assignees with OrderId 1 get Sign and all others get
                            // Approve. Any audit trail they arrived with is replaced by one Added
                            // entry.
                            if (item.OrderId == 1)
                                item.Action = ActionConstants.Sign;
                            else item.Action = ActionConstants.Approve;
                            item.AuditTrail = new List<AuditTrail>
                            {
                               new AuditTrail()
                               {
                                   AssigneeEmail = item.Email,
                                   AuditTrailAction = AuditTrailConstants.Added,
                                   AuditTrailIpAddress = ipAddress,
                               }
                            };
                            assigneeList.Add(item);

                        }
                    }
                    // The audit trail entries are saved together with their assignees through the
                    // navigation collection.
                    await _contentContext.Assignees.AddRangeAsync(assigneeList);
                    await _contentContext.SaveChangesAsync();
                    // After this point, a failure leaves the document and assignees in the
                    // database.
                    await transaction.CommitAsync(); // Commit the transaction
                    isCommitted = true;
                    // Returns the uploader even when the caller also sent an assignee with OrderId
                    // 1, because the uploader is first in the list.
                    var assignee1 = assigneeList.FirstOrDefault(x => x.OrderId == 1);
                    var assignee1Email = assignee1.Email;
                    var assignee1Type = assignee1.AssigneeType;
                    // The expiry is the current local time plus RequestExpirePeriod days,
                    // converted to Unix milliseconds using the local offset; with a period of 7, a
                    // request made now expires 7 days later.
                    var date = DateTime.Now.AddDays(Convert.ToInt32(UtilityConstants.RequestExpirePeriod));
                    var expireDateTimestamp = new DateTimeOffset(date).ToUnixTimeMilliseconds();
                    DocumentServiceDto documentServiceDto = new DocumentServiceDto
                    {
                        assignertype = assignee1Type,
                        email = assignee1Email,
                        callbackUrl = null,
                        expireDate = expireDateTimestamp,
                        message = null,
                        privateNote = null,
                        subject = mannuaFinalizeDto.subject,
                        SignatureImageId = mannuaFinalizeDto.signatureImageId,
                        UserId = foundUser.Id,
                        fileId = docId,
                    };
                    // Only the first assignee's email and type go into the signing request.
                    var createDocumentSignature = await _docService.SendDocumentRequest(documentServiceDto);
                    await _notificationRepo.CreateMannualFinalizeNotification(assigneeList, fileUploadResponse.Document);
                    await _notificationRepo.AddNotificationsAsync(foundUser.UserName, UtilityConstants.FinalizedSuccessfully, createDocumentSignature.Document.fileName);
                }
                else
                {
                    throw new InvalidOperationException("File upload did not return the document length.");
                }
                // The views are refreshed so that the query below can see the new document and its
                // recipients.
                await _contentContext.Database.ExecuteSqlRawAsync("REFRESH MATERIALIZED VIEW CONCURRENTLY recipient_view");
                await _contentContext.Database.ExecuteSqlRawAsync("REFRESH MATERIALIZED VIEW CONCURRENTLY document_details_view");
                var document = await _contentContext.documentDetails
                                             .FromSqlRaw("SELECT * FROM document_details_view WHERE document_id = {0}", docId)
                                             .FirstOrDefaultAsync();
                return new ResponseType
                {
                    StatusCode = SuccessConstants.DocumentUploadedSuccessCode,
                    Message = SuccessConstants.DocumentUploadedSuccess,
                    Document = document
                };
            }
            catch (Exception ex)
            {
                if (!isCommitted)
                    await transaction.RollbackAsync(); // Roll back the transaction
                // The inner exception's text is used when there is one; otherwise the exception's
                // own text is used.
                var errorRes = new ExceptionResponseType(ErrorConstants.documentErrorCode, ex.InnerException != null ? ex.InnerException.ToString() : ex.ToString());
                ex.Data.Add(ResponseConstants.ErrorResponse, errorRes);
                // A bare throw rethrows the same exception with its original stack trace, now
                // carrying the error response in its Data.
                throw;
            }
        }

    }

}
