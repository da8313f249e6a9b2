/*
 * Tells a document's pending signers by email that a chat has been opened on it, and records each
 * of them joining the chat group. BulkSendFileUpload loads the assignees whose status is Sent or
 * Viewed, in Indexing order. It builds a chat link that carries one shared custom token and looks
 * up the caller's organisation and a public copy of its logo. It then branches on the sending
 * option: OneByOne considers only the first such assignee, while Custom and Simultaneous go
 * through all of them. For each assignee not yet notified it queues a Hangfire email, sets
 * IsNotification and saves, then adds one "joined the group" Notification message if none exists.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Google.Cloud.Storage.V1;
using e_signature_dotnet.Utils.Mails;
using Microsoft.AspNetCore.SignalR;
using e_signature_dotnet.src.EmailTemplates;
using Microsoft.Extensions.Options;
using System.Net.NetworkInformation;
using System.Net.Http;
using e_signature_dotnet.src.Utils.CustomTokens;
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils;
using e_signature_dotnet.src.Configurations.Enums;
using Hangfire;
using Document = e_signature_dotnet.Models.Document;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {

        #region BulkSendFileUpload
        private async Task BulkSendFileUpload(List<int?> ids, Document document, int groupId, SendingOptions SendingOption)
        {
            // A fresh context is built from the stored options and disposed when the using block
            // ends. Every entity read, updated or added below is tracked by this one context, so
            // each SaveChangesAsync writes through it.
            using (var DatabaseContext = new e_signature_dotnet.Configurations.DataAccess.DatabaseContext(_dbContextOptions))
            {
                // Get Sent or Viewed Assignees //
                var DocumentAssignees = await DatabaseContext.Assignees.OrderBy(a => a.Indexing).Where(a => a.DocumentId == document.Id && (a.Status == AssigneeStatus.Sent || a.Status == AssigneeStatus.Viewed)).ToListAsync();
                // If the key is unset, the value is null and concatenates as an empty string, so
                // every link would begin with "?documentId=".
                var FrontEndURL = _configuration["FrontEndURL:SignUrl"];
                // With no Sent or Viewed assignees nothing else runs: no token is made, no logo is
                // copied and no mail is queued.
                if (DocumentAssignees.Any())
                {
                    var emailTemplate = "";
                    var documentUrl = "";
                    // Custom Token Here //
                    TokenService tokenGenerate = new TokenService();
                    // One token is generated per call and written into the link of every assignee
                    // handled below.
                    var custom_token = tokenGenerate.GenerateCustomToken();

                    var user = document.User;
                    // Get Auth User
                    var UserID = _jwtToken.ExtractUserId();

                    // The caller's id comes from the request's JWT and not from the document
                    // owner, so the organisation name and logo in the email are those of the
                    // caller's active organisation.
                    var cUser = await DatabaseContext.Users.FindAsync(UserID);

                    // Get Organization //
                    var Organization = await DatabaseContext.Organizations.FirstOrDefaultAsync(query => query.Id == cUser.ActiveOrganizationId);

                    // Get Profile Image //
                    var orgImage = Organization?.Logo;
                    // If orgImage is set then we copy it to the public bucket and pass its path
                    if (!string.IsNullOrEmpty(orgImage))
                    {
                        // The logo is copied under the same object name from the configured bucket
                        // (an empty name if unset) to the public bucket, and the returned public
                        // path replaces orgImage. An empty or null logo is passed to the templates
                        // unchanged.
                        FileUploadResponseType response = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgImage, orgImage);
                        orgImage = response.FilePath;

                    }

                    // Only these three options are handled; any other value falls through the
                    // switch and sends nothing.
                    switch (SendingOption)
                    {
                        // Because the query is ordered by Indexing, the assignee taken here is the
                        // lowest-indexed one still in Sent or Viewed, that is, the next signer in
                        // sequence.
                        case SendingOptions.OneByOne:
                            {
                                #region Sending File One By One
                                var singleAssignee = DocumentAssignees.FirstOrDefault();

                                // Example: DocumentId 7 gives "...?documentId=7&email=<escaped
                                // email>&dToken=<token>&isChatOpen=true". EscapeDataString turns
                                // characters such as "+" or "@" into percent codes, so an address
                                // cannot break the query string.
                                documentUrl = FrontEndURL + "?documentId=" + singleAssignee.DocumentId + "&email=" + Uri.EscapeDataString(singleAssignee.Email ?? "") + "&dToken=" + custom_token + "&isChatOpen=true";

                                // The names are HTML-encoded because this greeting is placed into
                                // the email's HTML.
                                var username = $"Hi {System.Net.WebUtility.HtmlEncode(singleAssignee?.FirstName)} {System.Net.WebUtility.HtmlEncode(singleAssignee?.LastName)},";

                                // Send Email
                                var subject = "You Have a New Chat Message for One of Your Documents";
                                // IsNotification marks an assignee already told about the chat, so
                                // calling this again for the same document sends that assignee
                                // nothing.
                                if (!singleAssignee.IsNotification)
                                {
                                    // An empty name is used when the caller has no active
                                    // organisation.
                                    emailTemplate = ChatNotificationTemplate.GetTemplate(user.FirstName, username, document.Title, documentUrl, Organization?.Name ?? "", orgImage);


                                    // The password is HTML-encoded so quotes or angle brackets in
                                    // it cannot break the email markup. Replace swaps every
                                    // "{{isPassword}}" in the template.
                                    if (!string.IsNullOrEmpty(singleAssignee.FilePassword))
                                    {
                                        var passwordhtml = $"Your password for this document is \"{System.Net.WebUtility.HtmlEncode(singleAssignee.FilePassword)}\"";

                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", passwordhtml);
                                    }
                                    else
                                    {
                                        // With no password the placeholder is removed, so the
                                        // literal "{{isPassword}}" never reaches the recipient.
                                        emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                    }

                                    // Hangfire records the call's argument values when the job is
                                    // enqueued, and the email is sent later by a background
                                    // worker. A failed send therefore does not throw here, and the
                                    // flag below is set anyway.
                                    BackgroundJob.Enqueue(() => _mailSender.SendEmail(singleAssignee.Email, subject, emailTemplate));

                                    singleAssignee.IsNotification = true;
                                    DatabaseContext.Assignees.Update(singleAssignee);
                                    // The flag is saved before the chat message is written, so if
                                    // a later step throws, this assignee is still marked as
                                    // notified.
                                    await DatabaseContext.SaveChangesAsync();

                                    // The lookup looks for the Notification message that is
                                    // created below.
                                    var existingJoinMessage = await DatabaseContext.Messages.FirstOrDefaultAsync(m => m.GroupId == groupId && m.AssigneeId == singleAssignee.Id && m.MessageType == e_signature_dotnet.Configurations.Enums.MessageTypeEnum.Notification);
                                    // Save join notification message
                                    if (existingJoinMessage == null)
                                    {
                                        // The message text uses the raw first name, unlike the
                                        // encoded greeting used in the email.
                                        var message = new Message
                                        {
                                            TextMessage = $"{singleAssignee.FirstName} joined the group.",
                                            MessageType = e_signature_dotnet.Configurations.Enums.MessageTypeEnum.Notification,
                                            AssigneeId = singleAssignee.Id,
                                            GroupId = groupId
                                        };
                                        // Saving here, together with the lookup above, keeps at
                                        // most one Notification message per group and assignee
                                        // from this method.
                                        DatabaseContext.Messages.Add(message);
                                        await DatabaseContext.SaveChangesAsync();
                                    }
                                }

                                break;
                                #endregion
                            }
                        // Every assignee in Sent or Viewed state is handled in Indexing order.
                        // Each one gets its own link, built with the shared token.
                        case SendingOptions.Custom:
                            {
                                #region Sending File Custom
                                foreach (var assignee in DocumentAssignees)
                                {


                                    // The link has the same shape as in OneByOne, with this
                                    // assignee's document id and escaped email.
                                    documentUrl = FrontEndURL + "?documentId=" + assignee.DocumentId + "&email=" + Uri.EscapeDataString(assignee.Email ?? "") + "&dToken=" + custom_token + "&isChatOpen=true";

                                    var username = $"Hi {assignee?.FirstName} {assignee?.LastName},";

                                    var customsubject = "A Chat Conversation Has Been Initiated for One of Your Documents";
                                    // Assignees flagged by an earlier call are skipped, so only
                                    // newly pending signers are emailed.
                                    if (!assignee.IsNotification)
                                    {
                                        // The conversation template takes no sender or greeting,
                                        // unlike the chat notification template used for OneByOne.
                                        emailTemplate = ChatCoversationTemplate.GetTemplate(document.Title, documentUrl, Organization?.Name ?? "", orgImage);

                                        // Set FilePassword
                                        if (!string.IsNullOrEmpty(assignee.FilePassword))
                                        {
                                            var passwordhtml = $"Your password for this document is \"{System.Net.WebUtility.HtmlEncode(assignee.FilePassword)}\"";

                                            emailTemplate = emailTemplate.Replace("{{isPassword}}", passwordhtml);
                                        }
                                        else
                                        {
                                            emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                        }

                                        // emailTemplate is reused on each pass of the loop. Each
                                        // job keeps the value it had when it was enqueued, because
                                        // Hangfire stores the arguments at that moment.
                                        BackgroundJob.Enqueue(() => _mailSender.SendEmail(assignee.Email, customsubject, emailTemplate));
                                        assignee.IsNotification = true;
                                        DatabaseContext.Assignees.Update(assignee);
                                        // Each assignee's flag is saved on its own, so a failure
                                        // partway through the loop leaves the earlier assignees
                                        // marked.
                                        await DatabaseContext.SaveChangesAsync();

                                        // This lookup guards against a second join message for an
                                        // assignee who already has one in this group.
                                        var existingJoinMessage = await DatabaseContext.Messages.FirstOrDefaultAsync(m => m.GroupId == groupId && m.AssigneeId == assignee.Id && m.MessageType == e_signature_dotnet.Configurations.Enums.MessageTypeEnum.Notification);
                                        // Save join notification message
                                        if (existingJoinMessage == null)
                                        {
                                            var message = new Message
                                            {
                                                TextMessage = $"{assignee.FirstName} joined the group.",
                                                MessageType = e_signature_dotnet.Configurations.Enums.MessageTypeEnum.Notification,
                                                AssigneeId = assignee.Id,
                                                GroupId = groupId
                                            };
                                            DatabaseContext.Messages.Add(message);
                                            await DatabaseContext.SaveChangesAsync();
                                        }

                                    }
                                }
                                break;
                                #endregion
                            }
                        // The steps match the Custom case: every pending assignee gets the
                        // conversation email, the flag and a single join message.
                        case SendingOptions.Simultaneous:
                            {
                                #region Sending File Simultaneous Emails
                                foreach (var assignee in DocumentAssignees)
                                {
                                    documentUrl = FrontEndURL + "?documentId=" + assignee.DocumentId + "&email=" + Uri.EscapeDataString(assignee.Email ?? "") + "&dToken=" + custom_token + "&isChatOpen=true";

                                    var username = $"Hi {assignee?.FirstName} {assignee?.LastName},";

                                    var customsubject = "A Chat Conversation Has Been Initiated for One of Your Documents";
                                    if (!assignee.IsNotification)
                                    {
                                        emailTemplate = ChatCoversationTemplate.GetTemplate(document.Title, documentUrl, Organization?.Name ?? "", orgImage);

                                        // Set FilePassword
                                        if (!string.IsNullOrEmpty(assignee.FilePassword))
                                        {
                                            var passwordhtml = $"Your password for this document is \"{System.Net.WebUtility.HtmlEncode(assignee.FilePassword)}\"";

                                            emailTemplate = emailTemplate.Replace("{{isPassword}}", passwordhtml);
                                        }
                                        else
                                        {
                                            emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                                        }

                                        // All the emails are queued within this one call, and the
                                        // Hangfire workers decide when each is actually sent.
                                        BackgroundJob.Enqueue(() => _mailSender.SendEmail(assignee.Email, customsubject, emailTemplate));

                                        assignee.IsNotification = true;
                                        DatabaseContext.Assignees.Update(assignee);
                                        await DatabaseContext.SaveChangesAsync();

                                        var existingJoinMessage = await DatabaseContext.Messages.FirstOrDefaultAsync(m => m.GroupId == groupId && m.AssigneeId == assignee.Id && m.MessageType == e_signature_dotnet.Configurations.Enums.MessageTypeEnum.Notification);
                                        // Save join notification message
                                        if (existingJoinMessage == null)
                                        {
                                            var message = new Message
                                            {
                                                TextMessage = $"{assignee.FirstName} joined the group.",
                                                MessageType = e_signature_dotnet.Configurations.Enums.MessageTypeEnum.Notification,
                                                AssigneeId = assignee.Id,
                                                GroupId = groupId
                                            };
                                            // The join message is saved right away, so the next
                                            // assignee's lookup sees the messages already added by
                                            // this loop.
                                            DatabaseContext.Messages.Add(message);
                                            await DatabaseContext.SaveChangesAsync();
                                        }
                                    }
                                }
                                break;
                                #endregion
                            }
                    }
                }
            }
        }
        #endregion
    }
}
