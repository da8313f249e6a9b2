/*
 * Sends a document's pending emails to its assignees according to the chosen sending option, and
 * records what was sent. The document, with its files, overlays, assignees and attachments, is
 * loaded through the class's field context, and the method returns without doing anything unless
 * one of its overlays belongs to the given email. A new DI scope then supplies a second
 * DatabaseContext, which loads the assignees still to be handled. One initiated PDF copy, one
 * access token and the attachment bytes are built once and reused by the emails of this call.
 * Signers get a sign-request link, while ReceiveInitiatedCopy assignees get the PDF and
 * attachments, each email being queued as a Hangfire job. Alongside each email the assignee's
 * status, a DocumentHistory row and, when a group is given, a notification Message are saved.
 */
using System.Net;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.Models;
using e_signature_dotnet.Configurations.Enums;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Utils.CustomTokens;
using System.Linq.Expressions;
using Hangfire;
using Microsoft.Extensions.DependencyInjection;

namespace e_signature_dotnet.Repositories.PublicDocument
{
    public partial class PublicDocumentRepo : IPublicDocumentRepo
    {
        /// <summary>
        /// SendingOption picks which assignees are emailed now: OneByOne, Custom or Simultaneous. A
        /// value outside those cases leaves the switch without sending, although the initiated copy
        /// is still built and saved when assignees exist. email must match an overlay on one of the
        /// document's files. userId identifies the initiator, whose active organization supplies
        /// the sender name. authUserName and fromWorkspaceName are passed into the templates, and
        /// organizationName fills {{organizationName}} in the review emails and in the OneByOne
        /// sign request.
        /// </summary>
        public async Task SendEmailToOthers(SendingOptions SendingOption, int documentId, string email, int userId, string organizationName, int? groupId, string authUserName, string fromWorkspaceName)
        {
            // The document is read and tracked by the field context, which matters for the
            // InitiatedCopy save later. Files is included twice so that Overlays with their
            // Signature and FileLinks are both loaded; EF Core merges the two include paths. The
            // filter matches only when some file has an overlay whose Email equals email exactly
            // as passed.
            var document = await _dbContext.Documents
                                            .Include(d => d.Workspace)
                                                .ThenInclude(w => w.Organization)
                                            .Include(d => d.User)
                                            .Include(d => d.DocumentSetting)
                                            .Include(d => d.Files)
                                                .ThenInclude(f => f.Overlays)
                                                    .ThenInclude(o => o.Signature)
                                            .Include(d => d.Assignees)
                                            .Include(d => d.Group)
                                            .Include(d => d.Attachments)
                                            .Include(d => d.Files)
                                                .ThenInclude(query => query.FileLinks)
                                            .Where(d => d.Id == documentId &&
                                                    d.Files.Any(f => f.Overlays.Any(o => o.Email == email)))
                                            .FirstOrDefaultAsync();

            // A missing document and an email with no overlay on it look the same here: the call
            // returns quietly, sending nothing and raising no error.
            if (document == null)
                return;

            // A fresh scope gives this call its own DatabaseContext, separate from the field
            // context that loaded document; it is disposed when this block ends.
            using (var scope = _serviceProvider.CreateScope())

            {
                // This local shadows the field, so unqualified _dbContext below means the scoped
                // context, while this._dbContext still reaches the field. The assignee query keeps
                // those with no status, Sent or Viewed, plus ReceiveInitiatedCopy ones not yet
                // CopySent, ordered by Indexing; every sending option below relies on that order,
                // and their status changes are saved through this scoped context.
                using var _dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();

                // Fetch all necessary data
                var assignees = await _dbContext.Assignees
                    .Where(a => a.DocumentId == document.Id && (a.Status == null || a.Status == AssigneeStatus.Sent || (a.Status != AssigneeStatus.CopySent && a.Authorization == FileAuthorizationType.ReceiveInitiatedCopy) || a.Status == AssigneeStatus.Viewed))
                    .OrderBy(a => a.Indexing)
                    .ToListAsync();

                // A missing workspace, organization or logo all collapse to an empty string, which
                // skips the bucket copy below and hands an empty logo to the templates.
                var logoUrl = document?.Workspace?.Organization?.Logo ?? "";
                var fromWorkspaceEmail = document?.Workspace?.Email ?? "";
                if (!string.IsNullOrEmpty(logoUrl))
                {
                    // The logo is copied into the public bucket with the same path as source and
                    // destination, and the returned FilePath replaces logoUrl so the templates
                    // point at the public copy. A null bucket name is passed on as an empty
                    // string.
                    var res = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", logoUrl, logoUrl);
                    logoUrl = res.FilePath;
                }

                // With no qualifying assignees nothing further happens: no initiated copy is
                // built, nothing is saved and no email is queued.
                if (assignees.Any())
                {
                    // Base address for every sign link built below; the document id, escaped email
                    // and token are appended as a query string.
                    string signUrl = _configuration["FrontEndURL:SignUrl"];
                    string emailTemplate = "";
                    // inititatorName is not reassigned anywhere below, so each {{authUserName}}
                    // replacement inserts an empty string.
                    string inititatorName = "";
                    // link stays empty until a signer's link is built, and the review templates
                    // receive whatever value it holds at that moment.
                    string link = "";

                    // The token is generated once per call and appended as dToken to every signer
                    // link built in this call, so signers emailed together carry the same token
                    // value.
                    var customToken = new TokenService();
                    var customTokenResponse = customToken.GenerateCustomToken();

                    // The initiator is looked up through the scoped context. A missing user, or
                    // one without an active organization, gives senderOrgId 0, and if no
                    // organization has that id senderOrgName ends up empty.
                    var initiatorUser = await _dbContext.Users.FindAsync(userId);
                    var senderOrgId = initiatorUser?.ActiveOrganizationId ?? 0;
                    // This lookup goes through the field context, not the scoped one.
                    var senderOrg = await this._dbContext.Organizations.Where(query => query.Id == senderOrgId).FirstOrDefaultAsync();
                    var senderOrgName = senderOrg?.Name ?? "";

                    // A null EmailMessage becomes empty, which the IsNullOrWhiteSpace checks below
                    // treat as nothing to personalise.
                    var emailMessage = document.EmailMessage ?? "";
                    var attachmentsList = document.Attachments;
                    Dictionary<string, byte[]> attachments = new Dictionary<string, byte[]>();

                    // The returned tuple holds the stored file name and the merged PDF bytes; the
                    // bytes are attached to every ReceiveInitiatedCopy email in this call.
                    var initiatedCopyResult = await _documents.CreateAndGetInitiatedDocument(document);
                    var fileName = initiatedCopyResult.Item1;
                    var mergedPdfBytes = initiatedCopyResult.Item2;

                    var initiatedDocumentLink = await _googleStorage.GenerateSignedUrl(fileName);

                    // document is tracked by the field context, not the scoped one, so the save
                    // must go through this._dbContext for InitiatedCopy to be persisted.
                    document.InitiatedCopy = fileName;
                    await this._dbContext.SaveChangesAsync();

                    // Each attachment is downloaded through a freshly signed URL and keyed by its
                    // Name plus the extension of its stored path: Name "Contract" with a path
                    // ending in "a.pdf" gives "Contract.pdf". Dictionary.Add throws on a repeated
                    // key, so two attachments giving the same name end the call here, after
                    // InitiatedCopy has already been saved.
                    if (attachmentsList != null && attachmentsList.Any())
                    {
                        foreach (var attachment in attachmentsList)
                        {
                            var signedUrl = await _googleStorage.GenerateSignedUrl(attachment.FilePath);
                            attachments.Add(attachment.Name + Path.GetExtension(attachment.FilePath), await _documentRepo.DownloadFileContentAsync(signedUrl));
                        }
                    }

                    // All three cases repeat the same per-recipient steps: build the subject and
                    // template, fill or clear {{isPassword}}, enqueue the email, set the status,
                    // add a history row and, with a group, a join notification. They differ only
                    // in which assignees are picked and when changes are saved.
                    switch (SendingOption)
                    {
                        case SendingOptions.OneByOne:
                            // Logic for OneByOne
                            var cAssignees = new List<Models.Assignee>();
                            // Stays null when every remaining assignee is a copy recipient; the
                            // sign-request half of this case is then skipped.
                            Models.Assignee singleAssignee = null;
                            string subject = "";
                            // Walking in Indexing order, leading ReceiveInitiatedCopy assignees
                            // are collected until the first other assignee, who becomes the only
                            // signer emailed now. With Indexing 1 copy, 2 copy, 3 signer, 4
                            // signer, cAssignees holds 1 and 2, singleAssignee is 3, and 4 is left
                            // for a later call.
                            foreach (var item in assignees)
                            {
                                if (item.Authorization == FileAuthorizationType.ReceiveInitiatedCopy)
                                {
                                    cAssignees.Add(item);
                                    continue;
                                }
                                singleAssignee = item;
                                break;
                            }

                            // The message is personalised once with the chosen signer's
                            // salutation, title and first name, and that same text is also used in
                            // the copy emails below. A null value passed to Replace removes the
                            // placeholder.
                            if (!string.IsNullOrWhiteSpace(emailMessage) && singleAssignee != null)
                            {
                                emailMessage = emailMessage.Replace("{{salutation}}", singleAssignee.Salutation);
                                emailMessage = emailMessage.Replace("{{title}}", singleAssignee.Title);
                                emailMessage = emailMessage.Replace("{{name}}", singleAssignee.FirstName);
                            }

                            // Copy recipients are handled before the signer, and link is still
                            // empty at this point, so their review template gets an empty link.
                            if (cAssignees.Count > 0)
                            {
                                foreach (var item in cAssignees)
                                {

                                    // A null or empty EmailSubject falls back to the review title;
                                    // otherwise the document's subject is used unchanged.
                                    subject = string.IsNullOrEmpty(document.EmailSubject) ?
                                                    "Document Ready for Review: “" + document.Title + "”" :
                                                     document.EmailSubject;

                                    // Build email template
                                    emailTemplate = InProgressTemplate.GetTemplate(document.Title, senderOrgName, link, emailMessage, logoUrl, authUserName, fromWorkspaceName, fromWorkspaceEmail);

                                    // Fill in template placeholders
                                    emailTemplate = emailTemplate.Replace("{{authUserName}}", inititatorName);
                                    emailTemplate = emailTemplate.Replace("{{organizationName}}", organizationName);

                                    // A non-empty FilePassword is spelled out in a sentence in
                                    // place of {{isPassword}}; otherwise the placeholder is
                                    // removed so it does not show in the email.
                                    if (!string.IsNullOrEmpty(item.FilePassword))
                                    {
                                        var txtPwd = "Your password for this document is \"" + item.FilePassword + "\"";
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", txtPwd);
                                    }
                                    else
                                    {
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                    }

                                    // Assign Backgroung job to send email
                                    BackgroundJob.Enqueue(() => this._mailSender.SendEmail(item.Email, subject, emailTemplate, mergedPdfBytes, attachments, document.Title + ".pdf"));

                                    // Hangfire evaluates the job's arguments when it is enqueued,
                                    // so later reassignments of subject and emailTemplate in this
                                    // loop do not alter emails already queued. The status change
                                    // stays in memory until the save after the loop.
                                    item.Status = AssigneeStatus.CopySent;

                                    // Add document history
                                    var docHistory = new e_signature_dotnet.src.Models.DocumentHistory
                                    {
                                        DocumentId = document.Id,
                                        Name = item.FirstName + " " + item.LastName,
                                        status = DocumentHistoryStatus.InProgress,
                                        message = $"<b>{WebUtility.HtmlEncode(item.FirstName)} {WebUtility.HtmlEncode(item.LastName)}</b> has received In progress copy of <b>{WebUtility.HtmlEncode(document.Title)}</b> via email",
                                        CreatedAt = DateTime.UtcNow
                                    };
                                    // Names and title are HTML-encoded because the history message
                                    // itself carries <b> markup.
                                    _dbContext.DocumentHistories.Add(docHistory);

                                    // Save joined-group message for the assignee
                                    if (groupId != null)
                                    {
                                        // With a group, each emailed assignee also gets a "joined
                                        // the group" notification tied to that group and assignee.
                                        var message = new Models.Message
                                        {
                                            TextMessage = $"{item.FirstName} joined the group.",
                                            MessageType = MessageTypeEnum.Notification,
                                            AssigneeId = item.Id,
                                            GroupId = groupId.Value,
                                        };
                                        _dbContext.Messages.Add(message);
                                    }
                                }

                                // The copy recipients are written in one batch after the loop, so
                                // their statuses, history rows and messages are stored by a single
                                // SaveChangesAsync.
                                _dbContext.Assignees.UpdateRange(cAssignees);
                                await _dbContext.SaveChangesAsync();
                            }

                            // Only copy recipients were pending, so no sign request goes out and
                            // the case ends.
                            if (singleAssignee == null)
                                break;

                            // The sign link carries the document id, the escaped email and the
                            // call's token; an email containing "+" or "@" is sent as %2B or %40
                            // so the query string keeps it intact.
                            link = signUrl + "?documentId=" + singleAssignee.DocumentId + "&email=" + Uri.EscapeDataString(singleAssignee.Email) + "&dToken=" + customTokenResponse;


                            // A null or empty EmailSubject falls back to the signature title;
                            // otherwise the document's subject is used as is.
                            subject = string.IsNullOrEmpty(document.EmailSubject) ?
                                                "Document Ready for Signature: “" + document.Title + "”" :
                                                document.EmailSubject;

                            // Build email template
                            emailTemplate = SignRequestTemplate.GetTemplate(document.Title, senderOrgName, link, emailMessage, logoUrl, authUserName, fromWorkspaceName, fromWorkspaceEmail);

                            // Fill in template placeholders
                            emailTemplate = emailTemplate.Replace("{{authUserName}}", inititatorName);
                            emailTemplate = emailTemplate.Replace("{{organizationName}}", organizationName);

                            // Same password handling as for copy recipients, using the signer's
                            // own FilePassword.
                            if (!string.IsNullOrEmpty(singleAssignee.FilePassword))
                            {
                                var txtPwd = "Your password for this document is \"" + singleAssignee.FilePassword + "\"";
                                emailTemplate = emailTemplate.Replace("{{isPassword}}", txtPwd);
                            }
                            else
                            {
                                emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                            }


                            // Assign Backgroung job to send email
                            BackgroundJob.Enqueue(() => this._mailSender.SendEmail(singleAssignee.Email, subject, emailTemplate));

                            // The signer is marked Sent and flagged for update in the scoped
                            // context; the single save below writes it together with its history
                            // row and message.
                            singleAssignee.Status = AssigneeStatus.Sent;
                            _dbContext.Assignees.Update(singleAssignee);

                            // Add document history
                            var docHistory1 = new e_signature_dotnet.src.Models.DocumentHistory
                            {
                                DocumentId = document.Id,
                                Name = singleAssignee.FirstName + " " + singleAssignee.LastName,
                                status = DocumentHistoryStatus.Sent,
                                message = $"<b>{WebUtility.HtmlEncode(document.Title)}</b> sent to <b>{WebUtility.HtmlEncode(singleAssignee.FirstName)} {WebUtility.HtmlEncode(singleAssignee.LastName)}</b> via email",
                                CreatedAt = DateTime.UtcNow
                            };
                            _dbContext.DocumentHistories.Add(docHistory1);

                            // Save joined-group message for the assignee
                            if (groupId != null)
                            {
                                var message = new Models.Message
                                {
                                    TextMessage = $"{singleAssignee.FirstName} joined the group.",
                                    MessageType = MessageTypeEnum.Notification,
                                    AssigneeId = singleAssignee.Id,
                                    GroupId = groupId.Value,
                                };
                                _dbContext.Messages.Add(message);
                            }

                            // One save covers the signer's status, history row and join
                            // notification.
                            await _dbContext.SaveChangesAsync();

                            break;

                        case SendingOptions.Custom:
                            // Logic for Custom
                            var orderedAssignees = assignees.OrderBy(a => a.Indexing).ToList();

                            // Assignees are grouped by Indexing in ascending order; GroupBy keeps
                            // first-appearance order, so groups come out sorted. Each group's
                            // members that are neither Sent nor CopySent are collected, and the
                            // walk stops after the first group holding anyone other than a copy
                            // recipient. With groups 1 {copy}, 2 {signer A, signer B}, 3 {signer
                            // C}, the copy recipient, A and B are emailed now and C waits.
                            var filteredAssignees = new List<Models.Assignee>();

                            // Iterate through each group of assignees created
                            foreach (var group in orderedAssignees.GroupBy(a => a.Indexing))
                            {
                                // Collect assignees in the group that are neither 'Sent' nor 'CopySent'
                                var sentAssignees = group.Where(a => a.Status != AssigneeStatus.Sent && a.Status != AssigneeStatus.CopySent).ToList();
                                // The stop check below runs even when this group added nobody, so
                                // a group whose signers are all already Sent still halts the walk
                                // before later groups.
                                filteredAssignees.AddRange(sentAssignees);

                                // Break if any of the assignees is not marked as 'ReceiveInitiatedCopy'
                                if (group.Any(a => a.Authorization != FileAuthorizationType.ReceiveInitiatedCopy))
                                    break;
                            }

                            // Each pick is saved by its own SaveChangesAsync at the end of the
                            // iteration. If one save throws, earlier assignees' statuses and
                            // history rows are already stored and their emails already queued.
                            foreach (var assignee in filteredAssignees)
                            {
                                // Personalisation starts from the shared emailMessage for each
                                // assignee, so one recipient's details never carry into the next.
                                var customizationalEmailMessage = emailMessage;
                                if (!string.IsNullOrWhiteSpace(customizationalEmailMessage))
                                {
                                    customizationalEmailMessage = customizationalEmailMessage.Replace("{{salutation}}", assignee.Salutation);
                                    customizationalEmailMessage = customizationalEmailMessage.Replace("{{title}}", assignee.Title);
                                    customizationalEmailMessage = customizationalEmailMessage.Replace("{{name}}", assignee.FirstName);
                                }

                                // In this branch link holds the most recent signer's link if a
                                // signer came earlier in filteredAssignees, or is still empty
                                // otherwise.
                                if (assignee.Authorization == FileAuthorizationType.ReceiveInitiatedCopy)
                                {
                                    // Same fallback as the OneByOne review subject: a null or
                                    // empty EmailSubject gives the review title.
                                    subject = string.IsNullOrEmpty(document.EmailSubject) ?
                                                    "Document Ready for Review: “" + document.Title + "”" :
                                                     document.EmailSubject;

                                    // Build email template
                                    emailTemplate = InProgressTemplate.GetTemplate(document.Title, senderOrgName, link, customizationalEmailMessage, logoUrl, authUserName, fromWorkspaceName, fromWorkspaceEmail);

                                    // Fill in template placeholders
                                    emailTemplate = emailTemplate.Replace("{{authUserName}}", inititatorName);
                                    emailTemplate = emailTemplate.Replace("{{organizationName}}", organizationName);

                                    if (!string.IsNullOrEmpty(assignee.FilePassword))
                                    {
                                        var txtPwd = "Your password for this document is \"" + assignee.FilePassword + "\"";
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", txtPwd);
                                    }
                                    else
                                    {
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                    }


                                    // Assign Backgroung job to send email
                                    BackgroundJob.Enqueue(() => this._mailSender.SendEmail(assignee.Email, subject, emailTemplate, mergedPdfBytes, attachments, document.Title + ".pdf"));

                                    // CopySent takes the assignee out of later Custom picks,
                                    // because the group walk skips Sent and CopySent members.
                                    assignee.Status = AssigneeStatus.CopySent;

                                    // Save joined-group message for the assignee
                                    if (groupId != null)
                                    {
                                        var message = new Models.Message
                                        {
                                            TextMessage = $"{assignee.FirstName} joined the group.",
                                            MessageType = MessageTypeEnum.Notification,
                                            AssigneeId = assignee.Id,
                                            GroupId = groupId.Value,
                                        };
                                        _dbContext.Messages.Add(message);
                                    }

                                    // Add document history
                                    var docHistory = new e_signature_dotnet.src.Models.DocumentHistory
                                    {
                                        DocumentId = document.Id,
                                        Name = assignee.FirstName + " " + assignee.LastName,
                                        status = DocumentHistoryStatus.InProgress,
                                        message = $"<b>{WebUtility.HtmlEncode(assignee.FirstName)} {WebUtility.HtmlEncode(assignee.LastName)}</b> has received In progress copy of <b>{WebUtility.HtmlEncode(document.Title)}</b> via email",
                                        CreatedAt = DateTime.UtcNow
                                    };
                                    _dbContext.DocumentHistories.Add(docHistory);
                                    // Update flags the assignee as modified so the save at the end
                                    // of this iteration writes its new status.
                                    _dbContext.Assignees.Update(assignee);
                                }
                                else
                                {
                                    // The link is rebuilt for each signer from their own document
                                    // id and email, with the shared token.
                                    link = signUrl + "?documentId=" + assignee.DocumentId + "&email=" + Uri.EscapeDataString(assignee.Email) + "&dToken=" + customTokenResponse;


                                    // Unlike the other cases, a document subject is suffixed with
                                    // the title: subject "Please sign" and title "Lease" give
                                    // "Please sign - Lease". A null or empty subject falls back to
                                    // the signature title.
                                    var customSubject = string.IsNullOrEmpty(document.EmailSubject) ? 
                                                        ("Document Ready for Signature: “" + document.Title + "”") :
                                                        ($"{document.EmailSubject} - {document.Title}");

                                    // Build email template
                                    emailTemplate = SignRequestTemplate.GetTemplate(document.Title, senderOrgName, link, customizationalEmailMessage, logoUrl, authUserName, fromWorkspaceName, fromWorkspaceEmail);

                                    // This sign-request template goes through only the password
                                    // replacement; the {{authUserName}} and {{organizationName}}
                                    // replacements are applied only to the review emails.
                                    if (!string.IsNullOrEmpty(assignee.FilePassword))
                                    {
                                        var txtPwd = "Your password for this document is \"" + assignee.FilePassword + "\"";
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", txtPwd);
                                    }
                                    else
                                    {
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                    }


                                    // Assign Backgroung job to send email
                                    BackgroundJob.Enqueue(() => this._mailSender.SendEmail(assignee.Email, customSubject, emailTemplate));

                                    // Sent also excludes this assignee from later Custom picks,
                                    // through the status filter in the group walk.
                                    assignee.Status = AssigneeStatus.Sent;

                                    // Save joined-group message for the assignee
                                    if (groupId != null)
                                    {
                                        var message = new Models.Message
                                        {
                                            TextMessage = $"{assignee.FirstName} joined the group.",
                                            MessageType = MessageTypeEnum.Notification,
                                            AssigneeId = assignee.Id,
                                            GroupId = groupId.Value,
                                        };
                                        _dbContext.Messages.Add(message);
                                    }

                                    // Status, history row and any join notification are written by
                                    // the save at the end of this iteration.
                                    _dbContext.Assignees.Update(assignee);

                                    // Add document history
                                    var docHistory = new e_signature_dotnet.src.Models.DocumentHistory
                                    {
                                        DocumentId = document.Id,
                                        Name = assignee.FirstName + " " + assignee.LastName,
                                        status = DocumentHistoryStatus.Sent,
                                        message = $"<b>{WebUtility.HtmlEncode(document.Title)}</b> sent to <b>{WebUtility.HtmlEncode(assignee.FirstName)} {WebUtility.HtmlEncode(assignee.LastName)}</b> via email",
                                        CreatedAt = DateTime.UtcNow
                                    };
                                    _dbContext.DocumentHistories.Add(docHistory);
                                }
                                // Saving inside the loop persists each assignee before the next
                                // one is processed.
                                await _dbContext.SaveChangesAsync();
                            }
                            break;

                        // Every loaded assignee is considered in Indexing order, with no grouping
                        // or early stop.
                        case SendingOptions.Simultaneous:
                            // Logic for Simultaneous
                            foreach (var assignee in assignees)
                            {
                                // Personalisation runs before the status check below, so for
                                // assignees that are then skipped the personalised text is built
                                // and dropped.
                                var simmultaniousEmailMessage = emailMessage;
                                if (!string.IsNullOrWhiteSpace(simmultaniousEmailMessage))
                                {
                                    simmultaniousEmailMessage = simmultaniousEmailMessage.Replace("{{salutation}}", assignee.Salutation);
                                    simmultaniousEmailMessage = simmultaniousEmailMessage.Replace("{{title}}", assignee.Title);
                                    simmultaniousEmailMessage = simmultaniousEmailMessage.Replace("{{name}}", assignee.FirstName);
                                }

                                // Only assignees with no status yet are emailed here; Sent and
                                // Viewed ones, copy recipients included, are skipped without a
                                // save.
                                if (assignee.Status != null)
                                    continue;

                                if (assignee.Authorization == FileAuthorizationType.ReceiveInitiatedCopy)
                                {
                                    // A null or empty EmailSubject gives the review title;
                                    // otherwise the document's subject is used unchanged.
                                    subject = string.IsNullOrEmpty(document.EmailSubject) ?
                                                    "Document Ready for Review: “" + document.Title + "”" :
                                                     document.EmailSubject;

                                    // Build email template
                                    emailTemplate = InProgressTemplate.GetTemplate(document.Title, senderOrgName, link, simmultaniousEmailMessage, logoUrl, authUserName, fromWorkspaceName, fromWorkspaceEmail);

                                    // Fill in template placeholders
                                    emailTemplate = emailTemplate.Replace("{{authUserName}}", inititatorName);
                                    emailTemplate = emailTemplate.Replace("{{organizationName}}", organizationName);

                                    if (!string.IsNullOrEmpty(assignee.FilePassword))
                                    {
                                        var txtPwd = "Your password for this document is \"" + assignee.FilePassword + "\"";
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", txtPwd);
                                    }
                                    else
                                    {
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                    }

                                    // Assign Backgroung job to send email
                                    BackgroundJob.Enqueue(() => this._mailSender.SendEmail(assignee.Email, subject, emailTemplate, mergedPdfBytes, attachments, document.Title + ".pdf"));

                                    // CopySent is held in memory and written by the save at the
                                    // end of this iteration, together with the history row and any
                                    // join notification.
                                    assignee.Status = AssigneeStatus.CopySent;

                                    // Save joined-group message for the assignee
                                    if (groupId != null)
                                    {
                                        var message = new Models.Message
                                        {
                                            TextMessage = $"{assignee.FirstName} joined the group.",
                                            MessageType = MessageTypeEnum.Notification,
                                            AssigneeId = assignee.Id,
                                            GroupId = groupId.Value,
                                        };
                                        _dbContext.Messages.Add(message);
                                    }

                                    // Add document history
                                    var docHistory = new e_signature_dotnet.src.Models.DocumentHistory
                                    {
                                        DocumentId = document.Id,
                                        Name = assignee.FirstName + " " + assignee.LastName,
                                        status = DocumentHistoryStatus.InProgress,
                                        message = $"<b>{WebUtility.HtmlEncode(assignee.FirstName)} {WebUtility.HtmlEncode(assignee.LastName)}</b> has received In progress copy of <b>{WebUtility.HtmlEncode(document.Title)}</b> via email",
                                        CreatedAt = DateTime.UtcNow
                                    };
                                    _dbContext.DocumentHistories.Add(docHistory);
                                    _dbContext.Assignees.Update(assignee);
                                }
                                else
                                {
                                    // The link is rebuilt for each signer, so the copy recipients
                                    // that follow receive this signer's link in their template.
                                    link = signUrl + "?documentId=" + assignee.DocumentId + "&email=" + Uri.EscapeDataString(assignee.Email) + "&dToken=" + customTokenResponse;
                                    // Only a null EmailSubject falls back here; an empty string is
                                    // used as the subject as is, unlike the IsNullOrEmpty checks
                                    // in the other cases.
                                    var simultaniiousSubject = document.EmailSubject ??
                                                    "Document Ready for Signature: “" + document.Title + "”";

                                    // Build email template
                                    emailTemplate = SignRequestTemplate.GetTemplate(document.Title, senderOrgName, link, simmultaniousEmailMessage, logoUrl, authUserName, fromWorkspaceName, fromWorkspaceEmail);

                                    if (!string.IsNullOrEmpty(assignee.FilePassword))
                                    {
                                        var txtPwd = "Your password for this document is \"" + assignee.FilePassword + "\"";
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", txtPwd);
                                    }
                                    else
                                    {
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                    }

                                    // Assign Backgroung job to send email
                                    BackgroundJob.Enqueue(() => this._mailSender.SendEmail(assignee.Email, simultaniiousSubject, emailTemplate));

                                    // Sent is written by the save at the end of this iteration,
                                    // together with the history row and any join notification.
                                    assignee.Status = AssigneeStatus.Sent;
                                    _dbContext.Assignees.Update(assignee);

                                    // Save joined-group message for the assignee
                                    if (groupId != null)
                                    {
                                        var message = new Models.Message
                                        {
                                            TextMessage = $"{assignee.FirstName} joined the group.",
                                            MessageType = MessageTypeEnum.Notification,
                                            AssigneeId = assignee.Id,
                                            GroupId = groupId.Value,
                                        };
                                        _dbContext.Messages.Add(message);
                                    }

                                    // Add document history
                                    var docHistory = new e_signature_dotnet.src.Models.DocumentHistory
                                    {
                                        DocumentId = document.Id,
                                        Name = assignee.FirstName + " " + assignee.LastName,
                                        status = DocumentHistoryStatus.Sent,
                                        message = $"<b>{WebUtility.HtmlEncode(document.Title)}</b> sent to <b>{WebUtility.HtmlEncode(assignee.FirstName)} {WebUtility.HtmlEncode(assignee.LastName)}</b> via email",
                                        CreatedAt = DateTime.UtcNow
                                    };
                                    _dbContext.DocumentHistories.Add(docHistory);
                                }
                                // Each emailed assignee is saved before moving on; skipped
                                // assignees leave the loop through continue before reaching this
                                // save.
                                await _dbContext.SaveChangesAsync();
                            }
                            break;
                    }
                }
            }
        }
    }
}
