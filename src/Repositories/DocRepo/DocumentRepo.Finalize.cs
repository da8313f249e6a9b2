using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using System.Text.RegularExpressions;
using Hangfire;
using e_signature_dotnet.Configurations;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Utils;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.SignalRChatHub;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using MimeKit;
using Attachment = e_signature_dotnet.src.Models.Attachment;
using Document = e_signature_dotnet.Models.Document;
using File = e_signature_dotnet.Models.File;
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.Repositories.DocRepo
{
    public partial class DocumentRepo : IDocumentRepo
    {
        // Sends an initiated document to other users
        public async Task<ResponseType> FinalizeDocument(
            int docId,
            string? ipAddress
            )
        {
            // begin a transaction
            var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                // find the authenticated user and treat it as the comapany authority for further use
                var userId = _jwtToken.ExtractUserId();
                var authUser = await _dbContext.Users.FindAsync(userId);
                if (authUser == null) return new ResponseType
                {
                    StatusCode = StatusCodes.Status404NotFound,
                    Message = "No such user found with the provided token/id."
                };

                // find the current users selected workspace
                var uw = await _dbContext.UserWorkspaces
                .Include(query => query.Workspace)
                .FirstOrDefaultAsync(uw => uw.UserId == userId && uw.IsSelected == true);

                string? currentWorkspaceName = uw?.Workspace?.Title ?? "";
                string authUserName = $"{authUser.FirstName} {authUser.LastName}";

                // find the document
                var document = await _dbContext.Documents
                .Include(d => d.Attachments)
                .Include(d => d.Workspace)
                .ThenInclude(w => w.Organization)
                .Include(d => d.Files)
                .ThenInclude(f => f.Overlays)
                .ThenInclude(o => o.Signature)
                .FirstOrDefaultAsync(d => d.Id == docId);

                if (document == null) return new ResponseType
                {
                    StatusCode = StatusCodes.Status404NotFound,
                    Message = "No such document found with the provided id."
                };

                // only standard documents can be updated
                if (document.Type != DocumentType.Document)
                    return new ResponseType
                    {
                        StatusCode = StatusCodes.Status409Conflict,
                        Message = "Cannot update template type documents"
                    };

                string? organizationName = document?.Workspace?.Organization?.Name;


                // find the assignees to be notified
                var assigneesToBeNotified = await _dbContext.Assignees
                    .IgnoreQueryFilters()
                    .AsNoTracking()
                    .OrderBy(a => a.Indexing)
                    .Where(
                        a => a.DocumentId == document.Id &&
                        a.Authorization == FileAuthorizationType.GetNotified
                        ).ToListAsync();

                // remember these recievers to be notified
                var recievers = await _dbContext.Assignees
                        .IgnoreQueryFilters()
                        .OrderBy(a => a.Indexing)
                        .Where(
                        a => a.DocumentId == document.Id &&
                        a.Authorization == FileAuthorizationType.ReceiveCopy
                        ).ToListAsync();

                // remember the recievers of an initiated copy
                var initiatedCopyRecievers = await _dbContext.Assignees
                        .IgnoreQueryFilters()
                        .OrderBy(a => a.Indexing)
                        .Where(
                        a => a.DocumentId == document.Id &&
                        a.Authorization == FileAuthorizationType.ReceiveInitiatedCopy
                        ).ToListAsync();

                // upload the org logo on public bucket from org bucket
                // incase it is not null
                var orgLogo = document?.Workspace?.Organization?.Logo;
                if (!string.IsNullOrEmpty(orgLogo))
                {
                    var uploadResult = await _googleStorage.CopyToPublicBucketAsync(
                        _options.GoogleCloudStorageBucketName ?? "",
                        orgLogo,
                        orgLogo
                        );
                    orgLogo = uploadResult.FilePath;
                }

                // update all recievers as spectators for this doc history
                if (assigneesToBeNotified.Count > 0)
                {
                    // create doc history in the database
                    foreach (var reciever in assigneesToBeNotified.Select(
                            a => new
                                DocumentHistory
                            {
                                DocumentId = document.Id,
                                Name = $"{a.FirstName} {a.LastName}",
                                status = DocumentHistoryStatus.Notified,
                                message = $"You have been invited as a " + Regex.Replace(Regex.Replace(a.Authorization.ToString(), @"(?<=[a-z])([A-Z])", " $1"), @"^([a-z])|\s+([a-z])", x => x.Value.ToUpper()),
                                CreatedAt = DateTime.UtcNow
                            }
                            )
                        )
                    {
                        _dbContext.DocumentHistories.Add(reciever);
                    }
                    await _dbContext.SaveChangesAsync();
                }

                // find the user's workspace
                var fromUserWorkspace = await _dbContext.UserWorkspaces
                .Include(query => query.Workspace)
                .FirstOrDefaultAsync(w => w.UserId == userId && w.IsSelected == true);

                // set from user workspace
                string? fromWorkspaceName = fromUserWorkspace?.Workspace?.Title ?? "";

                // determine the status of the document to assign
                // get recievers length
                var receiversLength = await _dbContext.Assignees
                .OrderBy(a => a.Indexing)
                .Where(
                    a => a.DocumentId == document.Id &&
                    a.Authorization != FileAuthorizationType.ReceiveInitiatedCopy
                    ).ToListAsync();

                // handle mailing status
                if (receiversLength.Count == 0)
                {
                    // create doc in the database
                    var documentHistory = new DocumentHistory
                    {
                        DocumentId = document.Id,
                        Name = $"{authUser.FirstName} {authUser.LastName}",
                        status = DocumentHistoryStatus.Completed,
                        message = $"<b>{System.Net.WebUtility.HtmlEncode(authUser.FirstName)} {System.Net.WebUtility.HtmlEncode(authUser.LastName)}</b> has Completed <b>{System.Net.WebUtility.HtmlEncode(document.Title)}</b>.",
                        CreatedAt = DateTime.UtcNow
                    };
                    _dbContext.DocumentHistories.Add(documentHistory);
                    // create an activity
                    var activity = new Activity
                    {
                        IpAddress = ipAddress,
                        DocumentId = document.Id,
                        Type = ActivityType.Created,
                        PerformBy = authUser.Id,
                        CreatedAt = DateTime.UtcNow
                    };
                    _dbContext.Activities.Add(activity);
                    await _dbContext.SaveChangesAsync();
                    document.Status = DocumentStatus.Completed;
                }
                else
                {
                    document.Status = DocumentStatus.Sent;
                }

                // update the document status
                if (document.whome == ToWhome.MeOnly)
                {
                    document.Status = DocumentStatus.Completed;
                }
                document.SenderId = userId;
                _dbContext.Documents.Update(document);
                await _dbContext.SaveChangesAsync();

                // notify organization through a public message
                await _hubContext.Clients.All
                        .SendAsync(
                                @"DocStatusUpdated",
                                new DocStatusPayload
                                {
                                    DocId = document.Id,
                                    Status = document.Status,
                                    StringStatus = document.Status.ToString()
                                },
                                CancellationToken.None
                                );

                // post new notification to the members of the document's workspace
                await _notificationHelper.CreateDocumentNotificationAsync(
                    document.Id,
                    document.WorkspaceId,
                    NotificationType.DocumentSent,
                    document.Title,
                    $"The document {document.Title} has been sent to signees. View Documents to track the signees activity or cancel the document.");

                // create doc history in the database
                var documentHistory2 = new DocumentHistory
                {
                    DocumentId = document.Id,
                    Name = $"{authUser.FirstName} {authUser.LastName}",
                    status = DocumentHistoryStatus.Sent,
                    message = $"<b>{System.Net.WebUtility.HtmlEncode(authUser.FirstName)} {System.Net.WebUtility.HtmlEncode(authUser.LastName)}</b> has sent <b>{System.Net.WebUtility.HtmlEncode(document.Title)}</b> via email",
                    CreatedAt = DateTime.UtcNow
                };
                _dbContext.DocumentHistories.Add(documentHistory2);

                // create an activity
                var activity2 = new Activity
                {
                    IpAddress = ipAddress,
                    DocumentId = document.Id,
                    Type = ActivityType.Sent,
                    PerformBy = authUser.Id,
                    CreatedAt = DateTime.UtcNow
                };
                _dbContext.Activities.Add(activity2);
                await _dbContext.SaveChangesAsync();


                // --- Start Group chat
                var assigneesForChat = await _dbContext.Assignees
                    .Where(query => query.DocumentId == document.Id)
                    .ToListAsync();

                // collect ids
                var assigneesIdsFor = await _dbContext.Assignees
                    .Where(query => query.DocumentId == document.Id)
                    .Select(query => query.Id)
                    .ToListAsync();

                foreach (var assignee in assigneesForChat)
                {

                    string title = $"{assignee?.FirstName} {assignee?.LastName} - {authUser.FirstName} {authUser.LastName}";

                    DocChat docChat = new DocChat
                    {
                        DocumentId = docId,
                        ChatType = ChatTypeEnum.Individual,
                        Title = title,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };
                    _dbContext.DocChats.Add(docChat);
                    await _dbContext.SaveChangesAsync();

                    DocChatParticipant docChatParticipant = new DocChatParticipant
                    {
                        DocChatId = docChat.Id,
                        DocumentId = docId,
                        AssigneeId = assignee?.Id
                    };
                    _dbContext.DocChatParticipants.Add(docChatParticipant);
                    await _dbContext.SaveChangesAsync();
                }

                // --- Stop Group chat

                // the background jobs start once the send is committed
                await transaction.CommitAsync();

                if (assigneesToBeNotified.Count > 0)
                {
                    // enque the background job
                    var jobId = BackgroundJob.Enqueue(
                        () => NotifyAssignees(
                                assigneesToBeNotified,
                                document.Title,
                                authUserName,
                                organizationName,
                                docId,
                                authUserName,
                                currentWorkspaceName,
                                orgLogo
                                )
                            );
                }

                // create taks do the following
                // 1. loop through Files section of the document
                // 2. assign slugs to all the files
                //    mirror the files first and then asign the slugs
                //    lastly move the original file to Deleted folder
                var fileIds = document.Files.Select(file => file.Id).ToList();

                // number of assignies this document has
                // but not sign yet
                // because the document has been set 
                // only we need those
                var response = await _dbContext.Assignees.OrderByDescending(a => a.Indexing).Where(
                    a => a.DocumentId == document.Id &&
                    a.Status != AssigneeStatus.Signed
                    ).ToListAsync();

                var numberOfAssignees = response.Count;

                // pass the list independently to the function to handle
                var jobId2 = BackgroundJob.Enqueue(
                    () => ProcessDocument(fileIds)
                );

                // fileIds is already a list
                var fileIdsList = fileIds; // This is already a List<int>

                var jobId3 = BackgroundJob.ContinueWith(
                    jobId2,
                    () => WriteSlugOnFiles(
                        fileIdsList,
                        numberOfAssignees,
                        document.Slug
                        ),
                    JobContinuationOptions.OnlyOnSucceededState
                );


                // at this point document should have been updated
                // with event if no further processing is pending

                // regardless an empty document has a pending task of
                // assigning slug, therefore it determines whether an initiated document
                // or a standard document has all the slugs attached with every file attached
                // in the file, ergo determines single file per documents

                // using continuation, create initial request if
                // it is an initiated document
                var jobId4 = BackgroundJob.ContinueWith(
                    jobId3,
                    () => CreateInitiatedDocument(
                        document.Id
                        ),
                    JobContinuationOptions.OnlyOnSucceededState
                );

                // based on who to whom, we send email to others, only others
                switch (document.whome)
                {
                    case ToWhome.MeAndOthers:
                        // send email to other people
                        var jobId = BackgroundJob.ContinueWith(jobId4,
                                            () => SendEmailToOthers(
                                                document.SendingOption,
                                                document.Id,
                                                userId,
                                                organizationName,
                                                authUserName,
                                                fromWorkspaceName
                                                ),
                                            JobContinuationOptions.OnlyOnSucceededState
                                            );

                        break;

                    case ToWhome.OthersOnly:
                        // send email to other people
                        var jobId1 = BackgroundJob.ContinueWith(jobId4,
                                            () => SendEmailToOthers(
                                                document.SendingOption,
                                                document.Id,
                                                userId,
                                                organizationName,
                                            authUserName,
                                                fromWorkspaceName
                                                ),
                                            JobContinuationOptions.OnlyOnSucceededState
                                            );
                        break;
                }

                return new ResponseType
                {
                    StatusCode = StatusCodes.Status200OK,
                    Message = "Email Sent Successfully",
                    Data = document
                };
            }
            catch (Exception e)
            {
                await transaction.RollbackAsync();
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = e.Message
                };
            }

        }
    }
}
