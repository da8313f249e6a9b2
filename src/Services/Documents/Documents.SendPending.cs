/*
 * Sends signing-reminder emails for one document to the assignees who have not finished it. The
 * assignees come from the database in Indexing order. The sending option decides who is mailed:
 * only the first pending assignee, every one with a non-negative Indexing, or all of them. Each
 * email carries a link to the front-end sign URL, a personalised body built from ReminderEmail's
 * template and the document's message, and an optional file password. After each email is sent,
 * that assignee is marked Sent and the change is saved straight away.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.EmailTemplates;
using e_signature_dotnet.src.Utils.CustomTokens;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using Document = e_signature_dotnet.Models.Document;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        private async Task SendPendingDocuments(int organizationId, string organizationName, Document document, SendingOptions SendingOption, string authUserName, string fromWorkspaceName, string orgLogo, string workSpaceEmail)
        {

            // Assignees whose Status is null, Sent or Viewed still count as pending, so people who
            // were already mailed are picked up again for a reminder. Sorting by Indexing before
            // filtering keeps the signing order that OneByOne relies on.
            var assignedList = await _dbContext.Assignees.OrderBy(a => a.Indexing).Where(a => a.DocumentId == document.Id && (a.Status == null || a.Status == AssigneeStatus.Sent || a.Status == AssigneeStatus.Viewed)).ToListAsync();
            var Urldata = _configuration["FrontEndURL:SignUrl"];

            // With no pending assignees the method returns without sending mail or saving changes.
            if (assignedList.Any())
            {
                string? body = "";
                string? subject = "";
                string DecryptedGuestId = "";
                TokenService t = new TokenService();
                // One token is made per call and shared by every link built below.
                string dToken = t.GenerateCustomToken();
                switch (SendingOption)
                {
                    case SendingOptions.OneByOne:
                        // Only the lowest-Indexing pending assignee is mailed. For example, with
                        // Indexing 0 Viewed and Indexing 1 null, only the assignee at index 0 gets
                        // a reminder.
                        var firstDoc = assignedList.FirstOrDefault();
                        DecryptedGuestId = Urldata + "?documentId=" + firstDoc.DocumentId + "&email=" + Uri.EscapeDataString(firstDoc.Email) + "&dToken=" + dToken;
                        // An empty salutation becomes "Hi", so "", "Mr", "Jane", "Doe" gives "Hi,
                        // Mr Jane Doe". A null salutation is not "" and prints as nothing, giving
                        // ", Mr Jane Doe".
                        var username = $"{(firstDoc.Salutation == "" ? "Hi" : firstDoc.Salutation)}, {firstDoc?.Title} {firstDoc?.FirstName} {firstDoc?.LastName}";
                        // Without a custom subject, a default title in quotes is used; otherwise
                        // the result is "Subject - Title".
                        subject = string.IsNullOrEmpty(document.EmailSubject) ? "Reminder Document for Signature: “" + document.Title + "”" : document.EmailSubject + " - " + document.Title;
                        var msg = document.EmailMessage;
                        // The placeholders are only replaced in a non-blank message. A null
                        // assignee field passed to Replace removes the placeholder.
                        if (!string.IsNullOrWhiteSpace(msg))
                        {
                            msg = msg.Replace("{{salutation}}", firstDoc.Salutation);
                            msg = msg.Replace("{{title}}", firstDoc.Title);
                            msg = msg.Replace("{{name}}", firstDoc.FirstName);
                        }
                        body = ReminderEmail.GetTemplate(username, document.Title, DecryptedGuestId, msg, authUserName, fromWorkspaceName, organizationName, "", orgLogo, workSpaceEmail);
                        // Any {{authUserName}} left after the template is filled with the
                        // recipient greeting, not with the authUserName parameter.
                        body = body.Replace("{{authUserName}}", username);
                        body = body.Replace("{{organizationName}}", organizationName);
                        // When no password is set, the {{isPassword}} placeholder is replaced with
                        // an empty string so it never shows up in the email.
                        if (!string.IsNullOrEmpty(firstDoc.FilePassword))
                        {
                            string pass = "Your password for this document is " + "\"" + firstDoc.FilePassword + "\"";
                            body = body.Replace("{{isPassword}}", pass);
                        }
                        else
                        {
                            body = body.Replace("{{isPassword}}", "");
                        }
                        await _mailSender.SendEmail(firstDoc.Email, subject, body);
                        // A Viewed assignee is set back to Sent here. Saving only after SendEmail
                        // returns means a failed send leaves the status unchanged.
                        firstDoc.Status = AssigneeStatus.Sent;
                        await _dbContext.SaveChangesAsync();
                        break;
                    case SendingOptions.Custom:
                        // Every pending assignee with Indexing 0 or higher is mailed in order;
                        // negative indexes are skipped.
                        foreach (var assignee in assignedList.Where(e => e.Indexing >= 0))
                        {
                            DecryptedGuestId = Urldata + "?documentId=" + assignee.DocumentId + "&email=" + Uri.EscapeDataString(assignee.Email) + "&dToken=" + dToken;
                            var usernameCustom = $"{(assignee.Salutation == "" ? "Hi" : assignee.Salutation)}, {assignee?.Title} {assignee?.FirstName} {assignee?.LastName}";
                            var subjectCustom = string.IsNullOrEmpty(document.EmailSubject) ? "Reminder Document for Signature:  “" + document.Title + "”" : document.EmailSubject + " - " + document.Title;
                            var msgCustom = document.EmailMessage;
                            if (!string.IsNullOrWhiteSpace(msgCustom))
                            {
                                msgCustom = msgCustom.Replace("{{salutation}}", assignee.Salutation);
                                msgCustom = msgCustom.Replace("{{title}}", assignee.Title);
                                msgCustom = msgCustom.Replace("{{name}}", assignee.FirstName);
                            }
                            var bodyCustom = ReminderEmail.GetTemplate(usernameCustom, document.Title, DecryptedGuestId, msgCustom, authUserName, fromWorkspaceName, organizationName, "", orgLogo, workSpaceEmail);
                            bodyCustom = bodyCustom.Replace("{{authUserName}}", usernameCustom);
                            bodyCustom = bodyCustom.Replace("{{organizationName}}", organizationName);
                            if (!string.IsNullOrEmpty(assignee.FilePassword))
                            {
                                string pass = "Your password for this document is " + "\"" + assignee.FilePassword + "\"";
                                bodyCustom = bodyCustom.Replace("{{isPassword}}", pass);
                            }
                            else
                            {
                                bodyCustom = bodyCustom.Replace("{{isPassword}}", "");
                            }
                            // Each assignee is saved right after their email, so if a later send
                            // throws, the earlier recipients stay marked Sent and the rest of the
                            // loop is skipped.
                            await _mailSender.SendEmail(assignee.Email, subjectCustom, bodyCustom);
                            assignee.Status = AssigneeStatus.Sent;
                            await _dbContext.SaveChangesAsync();
                        }
                        break;
                    case SendingOptions.Simultaneous:
                        // Unlike Custom, there is no Indexing filter, so every pending assignee
                        // fetched above gets a reminder.
                        foreach (var assignee in assignedList)
                        {
                            DecryptedGuestId = Urldata + "?documentId=" + assignee.DocumentId + "&email=" + Uri.EscapeDataString(assignee.Email) + "&dToken=" + dToken;
                            var usernameCustom = $"{(assignee.Salutation == "" ? "Hi" : assignee.Salutation)}, {assignee?.Title} {assignee?.FirstName} {assignee?.LastName}";
                            var subjectCustom = string.IsNullOrEmpty(document.EmailSubject) ? "Reminder Document for Signature: “" + document.Title + "”" : document.EmailSubject + " - " + document.Title;

                            var msgCustom = document.EmailMessage;
                            if (!string.IsNullOrWhiteSpace(msgCustom))
                            {
                                msgCustom = msgCustom.Replace("{{salutation}}", assignee.Salutation);
                                msgCustom = msgCustom.Replace("{{title}}", assignee.Title);
                                msgCustom = msgCustom.Replace("{{name}}", assignee.FirstName);
                            }

                            var bodyCustom = ReminderEmail.GetTemplate(usernameCustom, document.Title, DecryptedGuestId, msgCustom, authUserName, fromWorkspaceName, organizationName, "", orgLogo, workSpaceEmail);
                            bodyCustom = bodyCustom.Replace("{{authUserName}}", usernameCustom);
                            bodyCustom = bodyCustom.Replace("{{organizationName}}", organizationName);

                            if (!string.IsNullOrEmpty(assignee.FilePassword))
                            {
                                string pass = "Your password for this document is " + "\"" + assignee.FilePassword + "\"";
                                bodyCustom = bodyCustom.Replace("{{isPassword}}", pass);
                            }
                            else
                            {
                                bodyCustom = bodyCustom.Replace("{{isPassword}}", "");
                            }

                            // A failed send stops the loop, and the assignees not yet reached keep
                            // their old status. Any sending option other than these three matches
                            // no case, so nothing is sent.
                            await _mailSender.SendEmail(assignee.Email, subjectCustom, bodyCustom);
                            assignee.Status = AssigneeStatus.Sent;
                            await _dbContext.SaveChangesAsync();
                        }

                        break;
                }
            }

        }
    }
}
