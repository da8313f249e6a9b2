/*
 * Sends a document's notification emails to its assignees, using one of three strategies chosen by
 * SendingOptions. It loads the document with its attachments, group, workspace organization and
 * files, then loads the assignees in Indexing order. Next it builds the shared email material: a
 * public logo path, the initiated PDF copy and the downloaded attachments. Copy-only assignees get
 * an in-progress email with the PDF and attachments. Other assignees get a signing link. Each
 * assignee's Status is updated, group join messages are recorded, and in simultaneous mode history
 * rows are also written, all through a separately scoped DatabaseContext.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Utils.CustomTokens;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Net;

namespace e_signature_dotnet.Repositories.DocRepo
{
    public partial class DocumentRepo : IDocumentRepo
    {
        /// <summary>
        /// Reads the document, assignees and organization through _dbContext. All writes (assignee
        /// status, messages, histories) and the user lookup go through a new scoped
        /// DatabaseContext. Mail is not sent inline: each message becomes a Hangfire background
        /// job. organizationName and authUserName are only substituted into the in-progress
        /// template placeholders, while orgName comes from the sending user's active organization.
        /// </summary>
        public async Task SendEmailToOthers(SendingOptions sendingOption, int docId, int userId, string organizationName, string authUserName, string fromWorkspaceName)
        {
            try
            {
                // The includes bring in the attachments, the group id, the workspace logo and
                // email, and the file overlays, which CreateAndGetInitiatedDocument may need when
                // it builds the initiated copy.
                var document = await _dbContext.Documents
                    .Where(d => d.Id == docId)
                    .Include(d => d.Attachments)
                    .Include(d => d.Group)
                    .Include(d => d.Workspace).ThenInclude(w => w.Organization)
                    .Include(d => d.Files).ThenInclude(f => f.Overlays).ThenInclude(o => o.Signature)
                    .FirstOrDefaultAsync();

                // Sorting by Indexing defines the signing order that the OneByOne and Custom
                // branches depend on, where lower indexes are reached first.
                var assignees = await _dbContext.Assignees
                    .OrderBy(a => a.Indexing)
                    .Where(a => a.DocumentId == document.Id)
                    .ToListAsync();

                // The scope owns this second context and disposes it when the method returns, so
                // every SaveChangesAsync below must finish before then.
                using var scope = _serviceProvider.CreateScope();
                await using var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();

                // Base URL of the signing page. The per-assignee query string is appended to it
                // further down.
                var signUrl = _configuration["FrontEndURL:SignUrl"];
                // With no assignees nothing is prepared, sent or saved, and the method returns
                // normally.
                if (assignees.Count > 0)
                {
                    var emailTemplate = "";
                    var authUser = authUserName;
                    var link = "";
                    var tokenService = new TokenService();
                    // One token is generated per call, so every signing link built in this
                    // invocation carries the same dToken value.
                    var dToken = tokenService.GenerateCustomToken();

                    var user = await context.Users.FindAsync(userId);
                    // A missing user gives organization id 0, which is looked up like any other
                    // id; if no organization matches, orgName falls back to an empty string.
                    var senderOrgId = user?.ActiveOrganizationId ?? 0;
                    var organization = await _dbContext.Organizations.Where(query => query.Id == senderOrgId).FirstOrDefaultAsync();

                    var orgName = organization?.Name ?? "";
                    // The raw message may contain {{salutation}}, {{title}} and {{name}}
                    // placeholders, which are filled per assignee below.
                    var emailMessage = document.EmailMessage ?? "";
                    var logo = document?.Workspace?.Organization?.Logo ?? "";
                    var workspaceEmail = document?.Workspace?.Email ?? "";

                    // The stored logo path is replaced by the path of its copy in the public
                    // bucket, so that the emails point at a location that mail clients can load.
                    if (!string.IsNullOrEmpty(logo))
                    {
                        var publicLogo = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", logo, logo, null);
                        logo = publicLogo.FilePath;
                    }

                    // Null when the document has no group, in which case no "joined the group"
                    // notification messages are created.
                    dynamic groupId = document.Group?.Id;
                    var attachments = document.Attachments;
                    var attachmentsList = new Dictionary<string, byte[]>();

                    // Produces the initiated copy entity, stored on the document, and the merged
                    // PDF bytes. Those bytes are attached to every copy-receiver email as
                    // "<Title>.pdf".
                    var (initiatedCopy, mergedPdfBytes) = await _documents.CreateAndGetInitiatedDocument(document);
                    document.InitiatedCopy = initiatedCopy;

                    // Each attachment is fetched through a freshly generated signed URL and keyed
                    // by its Name plus the extension of its storage path, for example "Invoice"
                    // with path "x/inv.pdf" gives "Invoice.pdf". Dictionary.Add throws if two
                    // attachments produce the same key.
                    if (attachments != null && attachments.Any())
                    {
                        foreach (var attachment in attachments)
                        {
                            var fileUrl = await _googleStorage.GenerateSignedUrl(attachment.FilePath, 30, false);
                            attachmentsList.Add(attachment.Name + Path.GetExtension(attachment.FilePath), await DownloadFileContentAsync(fileUrl));
                        }
                    }

                    // Only OneByOne uses singleAssignee. subject is reused across branches and
                    // overwritten before each send.
                    Assignee singleAssignee = null;
                    var subject = "";

                    switch (sendingOption)
                    {
                        // Walks the ordered list and collects the leading copy-only assignees
                        // until it reaches the first assignee with any other authorization, who
                        // becomes the single signer. For example, [copy, copy, signer, signer]
                        // gives two copy emails and one signing request to the third assignee; the
                        // fourth gets nothing now.
                        case SendingOptions.OneByOne:
                            var copyReceivers = new List<Assignee>();
                            foreach (var item in assignees)
                            {
                                if (item.Authorization != FileAuthorizationType.ReceiveInitiatedCopy)
                                {
                                    singleAssignee = item;
                                    break;
                                }
                                copyReceivers.Add(item);
                            }

                            // Copy receivers are handled before the signer, so the shared
                            // emailMessage still holds its unsubstituted placeholders when their
                            // templates are built.
                            if (copyReceivers.Count > 0)
                            {
                                foreach (var item in copyReceivers)
                                {
                                    // Copy emails use the custom subject unchanged, while signing
                                    // emails append " - Title" to it.
                                    subject = string.IsNullOrEmpty(document.EmailSubject) ? $"Document Ready for Review: “{document.Title}”" : document.EmailSubject;
                                    // link is still an empty string here, because the signing link
                                    // is only built for the signer afterwards.
                                    emailTemplate = InProgressTemplate.GetTemplate(document.Title, orgName, link, emailMessage, logo, authUserName, fromWorkspaceName, workspaceEmail);
                                    emailTemplate = emailTemplate.Replace("{{authUserName}}", authUser);
                                    emailTemplate = emailTemplate.Replace("{{organizationName}}", organizationName);
                                    if (!string.IsNullOrEmpty(item.FilePassword))
                                    {
                                        var passwordText = $"Your password for this document is \"{item.FilePassword}\"";
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", passwordText);
                                    }
                                    else
                                    {
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                    }

                                    // Hangfire evaluates and serializes the call arguments when
                                    // the job is enqueued, so reassigning emailTemplate or subject
                                    // in later iterations does not change emails already queued.
                                    BackgroundJob.Enqueue(() => _mailSender.SendEmail(item.Email, subject, emailTemplate, mergedPdfBytes, attachmentsList, document.Title + ".pdf"));
                                    item.Status = AssigneeStatus.CopySent;

                                    if (groupId != null)
                                    {
                                        var message = new Message
                                        {
                                            TextMessage = $"{item.FirstName} joined the group.",
                                            MessageType = MessageTypeEnum.Notification,
                                            AssigneeId = item.Id,
                                            GroupId = groupId
                                        };
                                        context.Messages.Add(message);
                                    }
                                }
                                // All copy receivers are written in one batch, together with any
                                // group messages added above.
                                context.Assignees.UpdateRange(copyReceivers);
                                await context.SaveChangesAsync();
                            }

                            if (singleAssignee != null)
                            {
                                if (!string.IsNullOrWhiteSpace(emailMessage))
                                {
                                    // This mutates the shared emailMessage itself, which is safe
                                    // here only because the copy receivers' templates were already
                                    // built.
                                    emailMessage = emailMessage.Replace("{{salutation}}", singleAssignee.Salutation);
                                    emailMessage = emailMessage.Replace("{{title}}", singleAssignee.Title);
                                    emailMessage = emailMessage.Replace("{{name}}", singleAssignee.FirstName);
                                }

                                link = $"{signUrl}?documentId={singleAssignee.DocumentId}&email={Uri.EscapeDataString(singleAssignee.Email)}&dToken={dToken}";
                                subject = string.IsNullOrEmpty(document.EmailSubject) ? $"Document Ready for Signature: “{document.Title}”" : $"{document.EmailSubject} - {document.Title}";
                                emailTemplate = SignRequestTemplate.GetTemplate(document.Title, orgName, link, emailMessage, logo, authUserName, fromWorkspaceName, workspaceEmail);
                                if (!string.IsNullOrEmpty(singleAssignee.FilePassword))
                                {
                                    var passwordText = $"Your password for this document is \"{singleAssignee.FilePassword}\"";
                                    emailTemplate = emailTemplate.Replace("{{isPassword}}", passwordText);
                                }
                                else
                                {
                                    emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                }

                                // In this branch the Sent status is saved before the email job is
                                // queued, so a failed save leaves no job behind.
                                singleAssignee.Status = AssigneeStatus.Sent;
                                context.Assignees.Update(singleAssignee);
                                await context.SaveChangesAsync();
                                BackgroundJob.Enqueue(() => _mailSender.SendEmail(singleAssignee.Email, subject, emailTemplate));
                            }
                            break;

                        case SendingOptions.Custom:
                            // Already ordered by the query. GroupBy keeps first-seen order, so the
                            // groups come out by ascending Indexing.
                            var orderedAssignees = assignees.OrderBy(a => a.Indexing).ToList();
                            var currentBatch = new List<Assignee>();
                            // Groups are added whole until one of them contains a non-copy
                            // assignee, and that group is included too. Indexes 1 (copy), 2
                            // (copy), 3 (signers A and B), 4 (signer) give a batch of 1, 2, A and
                            // B. If every group is copy-only, every assignee is added.
                            foreach (var group in orderedAssignees.GroupBy(a => a.Indexing))
                            {
                                currentBatch.AddRange(group);
                                if (group.Any(a => a.Authorization != FileAuthorizationType.ReceiveInitiatedCopy))
                                {
                                    break;
                                }
                            }

                            // Every assignee sharing the stopping index is contacted at once, so
                            // parallel signers at one index all receive links.
                            foreach (var assignee in currentBatch)
                            {
                                // A per-assignee copy keeps each recipient's placeholder
                                // substitutions from leaking into the next recipient's message.
                                var personalMessage = emailMessage;
                                if (!string.IsNullOrWhiteSpace(personalMessage))
                                {
                                    personalMessage = personalMessage.Replace("{{salutation}}", assignee.Salutation);
                                    personalMessage = personalMessage.Replace("{{title}}", assignee.Title);
                                    personalMessage = personalMessage.Replace("{{name}}", assignee.FirstName);
                                }

                                // Copy-only recipients get the in-progress template with the PDF
                                // and attachments. Anyone else gets a signing link without
                                // attachments.
                                if (assignee.Authorization == FileAuthorizationType.ReceiveInitiatedCopy)
                                {
                                    subject = string.IsNullOrEmpty(document.EmailSubject) ? $"Document Ready for Review: “{document.Title}”" : document.EmailSubject;
                                    emailTemplate = InProgressTemplate.GetTemplate(document.Title, orgName, link, personalMessage, logo, authUserName, fromWorkspaceName, workspaceEmail);
                                    emailTemplate = emailTemplate.Replace("{{authUserName}}", authUser);
                                    emailTemplate = emailTemplate.Replace("{{organizationName}}", organizationName);
                                    if (!string.IsNullOrEmpty(assignee.FilePassword))
                                    {
                                        var passwordText = $"Your password for this document is \"{assignee.FilePassword}\"";
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", passwordText);
                                    }
                                    else
                                    {
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                    }

                                    BackgroundJob.Enqueue(() => _mailSender.SendEmail(assignee.Email, subject, emailTemplate, mergedPdfBytes, attachmentsList, document.Title + ".pdf"));
                                    assignee.Status = AssigneeStatus.CopySent;

                                    if (groupId != null)
                                    {
                                        var message = new Message
                                        {
                                            TextMessage = $"{assignee.FirstName} joined the group.",
                                            MessageType = MessageTypeEnum.Notification,
                                            AssigneeId = assignee.Id,
                                            GroupId = groupId
                                        };
                                        context.Messages.Add(message);
                                    }
                                    // Status and any group message are saved by the
                                    // SaveChangesAsync at the end of this iteration.
                                    context.Assignees.Update(assignee);
                                }
                                else
                                {
                                    // Rebuilt per signer, so each link carries that assignee's
                                    // escaped email alongside the shared dToken.
                                    link = $"{signUrl}?documentId={assignee.DocumentId}&email={Uri.EscapeDataString(assignee.Email)}&dToken={dToken}";
                                    var customSubject = string.IsNullOrEmpty(document.EmailSubject) ? $"Document Ready for Signature: “{document.Title}”" : $"{document.EmailSubject} - {document.Title}";
                                    emailTemplate = SignRequestTemplate.GetTemplate(document.Title, orgName, link, personalMessage, logo, authUserName, fromWorkspaceName, workspaceEmail);
                                    if (!string.IsNullOrEmpty(assignee.FilePassword))
                                    {
                                        var passwordText = $"Your password for this document is \"{assignee.FilePassword}\"";
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", passwordText);
                                    }
                                    else
                                    {
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                    }

                                    // Here the job is queued before the status is saved, so the
                                    // email can be queued even if the later save throws.
                                    assignee.Status = AssigneeStatus.Sent;
                                    BackgroundJob.Enqueue(() => _mailSender.SendEmail(assignee.Email, customSubject, emailTemplate));
                                    context.Assignees.Update(assignee);
                                }
                                // Saving once per assignee commits each recipient's changes
                                // separately. A failure part-way leaves earlier assignees already
                                // updated and their jobs queued.
                                await context.SaveChangesAsync();
                            }
                            break;

                        case SendingOptions.Simultaneous:
                            // Every assignee is contacted regardless of Indexing, and each one
                            // also gets a DocumentHistory row describing what was sent.
                            foreach (var assignee in assignees)
                            {
                                var personalMessage = emailMessage;
                                if (!string.IsNullOrWhiteSpace(personalMessage))
                                {
                                    personalMessage = personalMessage.Replace("{{salutation}}", assignee.Salutation);
                                    personalMessage = personalMessage.Replace("{{title}}", assignee.Title);
                                    personalMessage = personalMessage.Replace("{{name}}", assignee.FirstName);
                                }

                                if (assignee.Authorization == FileAuthorizationType.ReceiveInitiatedCopy)
                                {
                                    subject = string.IsNullOrEmpty(document.EmailSubject) ? $"Document Ready for Review: “{document.Title}”" : document.EmailSubject;
                                    emailTemplate = InProgressTemplate.GetTemplate(document.Title, orgName, link, personalMessage, logo, authUserName, fromWorkspaceName, workspaceEmail);
                                    emailTemplate = emailTemplate.Replace("{{authUserName}}", authUser);
                                    emailTemplate = emailTemplate.Replace("{{organizationName}}", organizationName);
                                    if (!string.IsNullOrEmpty(assignee.FilePassword))
                                    {
                                        var passwordText = $"Your password for this document is \"{assignee.FilePassword}\"";
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", passwordText);
                                    }
                                    else
                                    {
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                    }

                                    BackgroundJob.Enqueue(() => _mailSender.SendEmail(assignee.Email, subject, emailTemplate, mergedPdfBytes, attachmentsList, document.Title + ".pdf"));
                                    assignee.Status = AssigneeStatus.CopySent;

                                    if (groupId != null)
                                    {
                                        var message = new Message
                                        {
                                            TextMessage = $"{assignee.FirstName} joined the group.",
                                            MessageType = MessageTypeEnum.Notification,
                                            AssigneeId = assignee.Id,
                                            GroupId = groupId
                                        };
                                        context.Messages.Add(message);
                                    }
                                    context.Assignees.Update(assignee);

                                    // Names and title are HTML-encoded because the history message
                                    // is stored as markup with <b> tags. The Name column keeps the
                                    // raw names.
                                    var history = new DocumentHistory
                                    {
                                        DocumentId = document.Id,
                                        Name = $"{assignee.FirstName} {assignee.LastName}",
                                        status = DocumentHistoryStatus.InProgress,
                                        message = $"<b>{WebUtility.HtmlEncode(assignee.FirstName)} {WebUtility.HtmlEncode(assignee.LastName)}</b> has received In progress copy of <b>{WebUtility.HtmlEncode(document.Title)}</b> via email",
                                        CreatedAt = DateTime.UtcNow
                                    };
                                    context.DocumentHistories.Add(history);
                                }
                                else
                                {
                                    link = $"{signUrl}?documentId={assignee.DocumentId}&email={Uri.EscapeDataString(assignee.Email)}&dToken={dToken}";
                                    var simultaneousSubject = string.IsNullOrEmpty(document.EmailSubject) ? $"Document Ready for Signature: “{document.Title}”" : $"{document.EmailSubject} - {document.Title}";
                                    emailTemplate = SignRequestTemplate.GetTemplate(document.Title, orgName, link, personalMessage, logo, authUserName, fromWorkspaceName, workspaceEmail);
                                    if (!string.IsNullOrEmpty(assignee.FilePassword))
                                    {
                                        var passwordText = $"Your password for this document is \"{assignee.FilePassword}\"";
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", passwordText);
                                    }
                                    else
                                    {
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                    }

                                    assignee.Status = AssigneeStatus.Sent;
                                    context.Assignees.Update(assignee);

                                    // Recorded with status Sent for signers, in contrast to
                                    // InProgress for copy receivers above.
                                    var history = new DocumentHistory
                                    {
                                        DocumentId = document.Id,
                                        Name = $"{assignee.FirstName} {assignee.LastName}",
                                        status = DocumentHistoryStatus.Sent,
                                        message = $"<b>{WebUtility.HtmlEncode(document.Title)}</b> sent to <b>{WebUtility.HtmlEncode(assignee.FirstName)} {WebUtility.HtmlEncode(assignee.LastName)}</b> via email",
                                        CreatedAt = DateTime.UtcNow
                                    };
                                    context.DocumentHistories.Add(history);

                                    BackgroundJob.Enqueue(() => _mailSender.SendEmail(assignee.Email, simultaneousSubject, emailTemplate));
                                }
                                // Commits the status, optional group message and history row for
                                // this assignee before moving to the next.
                                await context.SaveChangesAsync();
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Writes the exception to the console, then rethrows it with its original stack
                // trace, so callers still see the failure.
                Console.WriteLine(ex);
                throw;
            }
        }
    }
}
