/*
 * Finalizes one recipient's signing of a document. It checks the document and the assignee, marks
 * the assignee signed, writes a history entry, and marks the document completed once no signer is
 * left pending. Changes are saved to the database context in several steps, and each status change
 * is broadcast to every connected SignalR client. After the saves, it chains Hangfire jobs so that
 * file processing, slug writing, optional emails to other parties and delivery to all recipients
 * run in that order. Completion counts are kept in the shared RealTimeConnections notification
 * store, keyed by owner email, and a fire-and-forget task pushes the summed count to the owner.
 */
using CsvHelper;
using e_signature_dotnet.Configurations;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO.PublicDocumentDto;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.SignalRChatHub;
using e_signature_dotnet.src.SignalRChatHub.Payload;
using e_signature_dotnet.Utils;
using Google.Apis.Storage.v1.Data;
using Hangfire;
using Hangfire.Server;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Design;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Runtime.Intrinsics.Arm;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;
using File = e_signature_dotnet.Models.File;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Repositories.DocRepo;
using e_signature_dotnet.SignalRChatHub;
using e_signature_dotnet.src.Services.Documents;
using e_signature_dotnet.src.Services.NotificationServices;
using e_signature_dotnet.src.Utils.ConifgOptions;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.Extensions.Options;

namespace e_signature_dotnet.Repositories.PublicDocument
{
    public partial class PublicDocumentRepo : IPublicDocumentRepo
    {
        private readonly DatabaseContext _dbContext;
        private readonly IJwtToken _jwtToken;
        private readonly IHubContext<ChatHub> _hubContext;
        private readonly IUploadFileService _uploadFileService;
        private readonly IConfiguration _configuration;
        private readonly IGoogleStorage _googleStorage;
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<PublicDocumentRepo> _logger;
        private readonly GCSConfigOptions _options;
        private readonly IDocuments _documents;
        private readonly IMailSender _mailSender;
        private readonly DocumentRepo _documentRepo;
        private readonly NotificationHelper _notificationHelper;

        /// <summary>
        /// Dependencies come from the container, and the GCS options are read once from their
        /// Value.
        /// </summary>
        public PublicDocumentRepo(DatabaseContext dbContext, IJwtToken jwtToken, IHubContext<ChatHub> hubContext, IUploadFileService uploadFileService, IConfiguration configuration, IGoogleStorage googleStorage, IServiceProvider serviceProvider, ILogger<PublicDocumentRepo> logger, IOptions<GCSConfigOptions> options, IDocuments documents, IMailSender mailSender, DocumentRepo documentRepo, NotificationHelper notificationHelper)
        {
            _dbContext = dbContext;
            _jwtToken = jwtToken;
            _hubContext = hubContext;
            _uploadFileService = uploadFileService;
            _configuration = configuration;
            _googleStorage = googleStorage;
            _serviceProvider = serviceProvider;
            _logger = logger;
            _options = options.Value;
            _documents = documents;
            _mailSender = mailSender;
            _documentRepo = documentRepo;
            _notificationHelper = notificationHelper;
        }

        public async Task<ResponseType> DocumentFinalize(int documentId, DocumentFinalizeDto finalizeDto, string ipAddress)
        {
            try
            {
                // The caller is taken from the JWT first; when no user matches that id, the lookup
                // falls back to the email in the request body.
                var userId = _jwtToken.ExtractUserId();
                var user = await _dbContext.Users.FindAsync(userId);

                //find the assignee
                if (user == null)
                {
                    user = await _dbContext.Users.Where(u => u.Email == finalizeDto.Email).FirstOrDefaultAsync();
                }

                // Overlays are filtered to the finalizing email both in the include and in the
                // where clause, so a document where that email has no overlay on any file comes
                // back null and gets the 404 below. Files is included twice so that both its
                // overlays (with signatures) and its file links are loaded.
                var document = await _dbContext.Documents
                    .Include(d => d.Workspace)
                    .ThenInclude(w => w.Organization)
                    .Include(d => d.User)
                    .Include(d => d.DocumentSetting)
                    .Include(d => d.Files)
                    .ThenInclude(f => f.Overlays.Where(o => o.Email == finalizeDto.Email))
                    .ThenInclude(o => o.Signature)
                    .Include(d => d.Assignees)
                    .Include(d => d.Group)
                    .Include(d => d.Files)
                    .ThenInclude(query => query.FileLinks)
                    .Where(d => d.Id == documentId && d.Files.Any(f => f.Overlays.Any(o => o.Email == finalizeDto.Email)))
                    .FirstOrDefaultAsync();

                #region Identifying Attributes

                // These use null-conditional access because they run before the null check; with
                // no owner, authUserName is a single space.
                var authUser = document?.User;
                var authUserName = authUser?.FirstName + " " + authUser?.LastName;
                var fromWorkspaceName = document?.Workspace?.Title ?? "";
                var organizationName = document?.Workspace?.Organization?.Name;

                #endregion

                if (document == null) return new ResponseType { StatusCode = 404, Message = "No such document found with the provided id." };

                // Only Sent or Viewed documents accept a finalize, so for example a Completed
                // document returns 409.
                if (document.Status != DocumentStatus.Sent && document.Status != DocumentStatus.Viewed)
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "Sorry! You cannot modify or perform action on this document."
                    };
                }

                var assignee = await _dbContext.Assignees
                .Where(a => a.Email == finalizeDto.Email && a.DocumentId == documentId)
                .FirstOrDefaultAsync();

                if (assignee == null) return new ResponseType { StatusCode = 404, Message = "No assignee found with the provided email, please contact your admin for more details." };

                // The assignee row is saved as signed before the document itself is touched.
                assignee.Status = AssigneeStatus.Signed;
                await _dbContext.SaveChangesAsync();

                //update document status for all
                document.Status = DocumentStatus.Sent;
                // A Viewed document goes back to Sent here; it moves to Completed below only when
                // no signer remains.
                _dbContext.Documents.Update(document);
                await _dbContext.SaveChangesAsync();

                //Update doc status on realtime
                await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload
                {
                    DocId = document.Id,
                    Status = document.Status,
                    StringStatus = document.Status.ToString()
                });

                // File ids are captured now because the background jobs receive plain ids, not
                // tracked entities.
                var fileids = document.Files.Select(file => file.Id).ToList();

                // Names and title are HTML-encoded because the message embeds them inside bold
                // tags.
                var history = new DocumentHistory()
                {
                    DocumentId = document.Id,
                    Name = assignee.FirstName + " " + assignee.LastName,
                    status = DocumentHistoryStatus.Finalized,
                    message = $"<b>{System.Net.WebUtility.HtmlEncode(assignee.FirstName)} {System.Net.WebUtility.HtmlEncode(assignee.LastName)}</b> has finalized <b>{System.Net.WebUtility.HtmlEncode(document.Title)}</b> document.",
                    CreatedAt = DateTime.UtcNow
                };
                _dbContext.DocumentHistories.Add(history);
                await _dbContext.SaveChangesAsync();

                //check if all the assignee has completed:
                var assignees = await _dbContext.Assignees.OrderBy(a => a.Indexing)
                    .Where(a => a.DocumentId == document.Id && a.Status != AssigneeStatus.Signed && a.Authorization != FileAuthorizationType.ReceiveInitiatedCopy)
                    .ToListAsync();

                // The query above ignores assignees who only receive a copy, so with one signed
                // signer and one pending copy recipient the list is empty and the document
                // completes.
                if (assignees.Count == 0)
                {
                    document.Status = DocumentStatus.Completed;

                    //Update doc status on realtime
                    await _hubContext.Clients.All.SendAsync("DocStatusUpdated", new DocStatusPayload
                    {
                        DocId = document.Id,
                        Status = document.Status,
                        StringStatus = document.Status.ToString()
                    });

                    // The completion entry is written through Task.Run but awaited, so it exists
                    // before the count task below reads it. Under the owner's email (an empty
                    // string when absent), the document id maps to the full assignee count, copy
                    // recipients included; with three assignees the stored value is 3.
                    await Task.Run(async () =>
                    {
                        string? user_id = document.User?.Email;
                        RealTimeConnections.Instance.notifications.DocsFinalizedForCompletion.GetOrAdd(user_id ?? "", (string key) =>
                        {
                            return RealTimeConnections.Instance.notifications.DocsFinalizedForCompletion[user_id ?? ""] = new ConcurrentDictionary<int, int?>();

                        })[document.Id] = document.Assignees?.Count;
                    });
                }

                // This save persists the Completed status set above before any job is enqueued.
                _dbContext.Documents.Update(document);
                await _dbContext.SaveChangesAsync();

                // the jobs start once this document's own changes are saved
                string jobId = BackgroundJob.Enqueue<DocumentRepo>(repo => repo.ProcessDocument(fileids));
                // Each ContinueWith job runs only after its parent job, and the lambda arguments
                // are evaluated and stored at enqueue time, so the document id and slug are fixed
                // at this point.
                string signId = BackgroundJob.ContinueWith(jobId, () => WriteSlugOnFiles(fileids, document.Id, document.Slug));

                // When no others step is added, the final delivery job chains straight onto the
                // slug job.
                var others_notify_jobId = signId; //for storing the job id for later chaining of jobs

                if (document.whome == ToWhome.MeAndOthers || document.whome == ToWhome.OthersOnly)
                {
                    var groupId = document.Group?.Id;
                    // The owner id falls back to 0 when the document has no user.
                    var docUserId = document?.User?.Id ?? 0;

                    others_notify_jobId = BackgroundJob.ContinueWith(signId, () => SendEmailToOthers(
                    document.SendingOption,
                    documentId,
                    finalizeDto.Email,
                    docUserId,
                    organizationName,
                    groupId,
                    authUserName,
                    fromWorkspaceName
                     ));
                }

                //sending in email to users depending on the sending options selected:
                var final_notify_jobId = BackgroundJob.ContinueWith(others_notify_jobId, () => SendDocumentToAllRecipients(document.Id, authUser.Email,
                finalizeDto.Email,
                organizationName
                ));

                //Fetch notification count:
                _ = Task.Run(async () =>
                {
                    // This task is not awaited, so its failures do not reach the catch and the
                    // response does not wait for the push. The count sums this document's entry
                    // across every owner's dictionary, treating null counts as 0.
                    var doc_userId = document.User?.Email;
                    int count = RealTimeConnections.Instance.notifications.DocsFinalizedForCompletion.Values
                                            .Where(innerDict => innerDict.ContainsKey(document.Id))
                                            .Sum(innerDict => innerDict[document.Id] ?? 0);

                    await RealTimeConnections.Instance.SendToClient(doc_userId ?? "",
                                                            MessageTypeConstants.REALTIME_TO_NOTIFY_COMPLETION_DOCUMENT,
                                                             null,
                                                             null,
                                                             null,
                                                             count
                                                        );
                });
                // The response carries the tracked document entity together with its loaded
                // navigations.
                return new ResponseType { StatusCode = 200, Message = "Document finalized successfully.", Data = document };
            }
            catch (Exception e)
            {
                // Any exception up to the job enqueueing becomes a 500 with its message; changes
                // that were already saved stay saved.
                return new ResponseType { StatusCode = 500, Message = e.Message };
            }
        }
    }
}
