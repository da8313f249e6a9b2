/*
 * Emails signing requests for a document and marks each recipient as Sent. When the list is
 * non-empty, it reads the sender's name and active organization, then builds one signing link per
 * recipient from the configured sign URL. Each link carries the document id, the escaped email and
 * a custom token shared by the whole call. It fills SignRequestTemplate and saves the assignee's
 * status through a context made in a fresh scope, then queues the email with Hangfire.
 * SendingOption picks the recipients: the first in the list, those with Indexing 1, or all of
 * them.
 */
using AutoMapper;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Utils.CustomTokens;
using e_signature_dotnet.Utils.Mails;
using Google.Cloud.Storage.V1;
using Hangfire;
using iTextSharp.text.pdf;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Org.BouncyCastle.Crypto.Generators;
using System.Net.Http.Json;

namespace e_signature_dotnet.src.Services.Documents
{

    public partial class Documents : ControllerBase, IDocuments
    {

        public async Task BackgroundSendingDocument(Document document, List<Assignee> assignedList, int userId, SendingOptions SendingOption, string organizationName)
        {
            try
            {
                // The context lives in its own scope and is disposed when the method ends. Status
                // updates are saved through it, while the sender and organization lookups below
                // read the injected _dbContext instead.
                using var scope = _serviceProvider.CreateScope();
                using var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
                string SignUrl = _configuration["FrontEndURL:SignUrl"];
                // With an empty list nothing is looked up, saved or sent.
                if (assignedList.Any() == true)
                {
                    var emailTemplate = "";
                    var authUserName = "";
                    var signingLink = "";
                    var cToken = new TokenService();
                    // One token is made per call and is reused in every link built below.
                    var dToken = cToken.GenerateCustomToken();
                    // If no user has userId, reading its name on the next line throws, and the
                    // catch rethrows.
                    var user = await dbContext.Users.FindAsync(userId);
                    var authName = user.FirstName + " " + user.LastName;
                    var sender = _dbContext.Users
                  .Where(u => u.Id == document.SenderId)
                  .FirstOrDefault();
                    // A missing sender gives " ", because null parts concatenate as empty strings.
                    authUserName = sender?.FirstName + " " + sender?.LastName;


                    // The id is 0 when there is no sender or no active organization, so
                    // senderOrgName is empty unless an organization with that id exists.
                    var senderOrgId = sender?.ActiveOrganizationId ?? 0;
                    var organization = await _dbContext.Organizations
                  .Where(query => query.Id == senderOrgId)
                  .FirstOrDefaultAsync();
                    var senderOrgName = organization?.Name ?? "";

                    var authOrg = await _dbContext.Organizations
            .Where(query => query.Id == user.Id)
            .FirstOrDefaultAsync();

                    var authOrgName = authOrg?.Name ?? "";

                    switch (SendingOption)
                    {
                        case SendingOptions.OneByOne:
                            var jobId = "";
                            // This takes the first assignee in the order the caller supplied,
                            // since the list is not re-sorted here; the check above guarantees
                            // there is one.
                            var singleAssignee = assignedList.FirstOrDefault();

                            signingLink = SignUrl + "?documentId=" + singleAssignee.DocumentId + "&email=" + Uri.EscapeDataString(singleAssignee.Email) + "&dToken=" + dToken;
                            // Only an exact empty string selects the default subject. For example,
                            // subject "Contract" with title "Lease" gives "Contract - Lease".
                            var subject = document.EmailSubject == "" ? "Document Ready for Signature: “" + document.Title + "”" : document.EmailSubject + " - " + document.Title;
                            var emailMessage = document.EmailMessage;
                            emailTemplate = SignRequestTemplate.GetTemplate(document.Title, senderOrgName, signingLink, emailMessage ?? "", "", authUserName, document.Workspace?.Title ?? "", document.Workspace?.Email ?? "");

                            // The template gets senderOrgName, but {{organizationName}} is filled
                            // with the caller's organizationName parameter.
                            emailTemplate = emailTemplate.Replace("{{authUserName}}", authUserName);
                            emailTemplate = emailTemplate.Replace("{{organizationName}}", organizationName);

                            // The placeholder is replaced in both branches, so the raw
                            // {{isPassword}} marker never reaches the recipient.
                            if (!string.IsNullOrEmpty(singleAssignee.FilePassword))
                            {
                                var isPassword = "Your password for this document is \"" + singleAssignee.FilePassword + "\"";
                                emailTemplate = emailTemplate.Replace("{{isPassword}}", isPassword);
                            }
                            else
                            {
                                emailTemplate = emailTemplate.Replace("{{isPassword}}", "");
                            }

                            // The assignee comes from outside this scoped context, so it is
                            // attached as Unchanged first. The status change below is then tracked
                            // and saved as an update. Attaching after the change would snapshot
                            // Sent as the original value, and nothing would be written.
                            dbContext.Entry(singleAssignee).State = EntityState.Unchanged;
                            singleAssignee.Status = AssigneeStatus.Sent;

                            // The status is saved before the email is queued, so a failed save
                            // queues no email for this assignee.
                            await dbContext.SaveChangesAsync();

                            // Hangfire serialises the arguments at enqueue time, so the finished
                            // subject and body are stored with the job.
                            jobId = BackgroundJob.Enqueue(() => _mailSender.SendEmail(singleAssignee.Email, subject, emailTemplate));

                            break;

                        case SendingOptions.Custom:
                            var emailjobId = "";

                            // Only assignees with Indexing 1 are emailed now. For example, indexes
                            // 1, 1 and 2 send two emails and leave the third assignee untouched.
                            foreach (var assignee in assignedList.Where(a => a.Indexing == 1))
                            {
                                signingLink = SignUrl + "?documentId=" + assignee.DocumentId + "&email=" + Uri.EscapeDataString(assignee.Email) + "&dToken=" + dToken;

                                var customsubject = document.EmailSubject == "" ? "Document Ready for Signature: “" + document.Title + "”" : document.EmailSubject + " - " + document.Title;
                                var customMessage = document.EmailMessage;
                                emailTemplate = SignRequestTemplate.GetTemplate(document.Title, senderOrgName, signingLink, customMessage ?? "", "", authUserName, document.Workspace?.Title ?? "", document.Workspace?.Email ?? "");

                                var customTemplate = emailTemplate.Replace("{{authUserName}}", authUserName);
                                customTemplate = customTemplate.Replace("{{organizationName}}", organizationName);

                                if (!string.IsNullOrEmpty(assignee.FilePassword))
                                {
                                    var isPassword = "Your password for this document is \"" + assignee.FilePassword + "\"";
                                    customTemplate = customTemplate.Replace("{{isPassword}}", isPassword);
                                }
                                else
                                {
                                    customTemplate = customTemplate.Replace("{{isPassword}}", "");
                                }

                                // Each assignee is attached, saved and queued on its own. A
                                // failure partway leaves the earlier ones marked Sent with their
                                // emails already queued.
                                dbContext.Entry(assignee).State = EntityState.Unchanged;
                                assignee.Status = AssigneeStatus.Sent;
                                await dbContext.SaveChangesAsync();

                                emailjobId = BackgroundJob.Enqueue(() => _mailSender.SendEmail(assignee.Email, customsubject, customTemplate));
                            }

                            break;
                        case SendingOptions.Simultaneous:
                            var joId = "";
                            // Every assignee is emailed regardless of Indexing.
                            foreach (var assignee in assignedList)
                            {
                                signingLink = SignUrl + "?documentId=" + assignee.DocumentId + "&email=" + Uri.EscapeDataString(assignee.Email) + "&dToken=" + dToken;

                                var simultaneousSubject = document.EmailSubject == ""
                                    ? "Document Ready for Signature: “" + document.Title + "”"
                                    : document.EmailSubject + " - " + document.Title;
                                var simultaneousMessage = document.EmailMessage;
                                emailTemplate = SignRequestTemplate.GetTemplate(document.Title, senderOrgName, signingLink, simultaneousMessage ?? "", "", authUserName, document.Workspace?.Title ?? "", document.Workspace?.Email ?? "");

                                var simultaneousTemplate = emailTemplate.Replace("{{authUserName}}", authUserName);
                                simultaneousTemplate = simultaneousTemplate.Replace("{{organizationName}}", organizationName);

                                if (!string.IsNullOrEmpty(assignee.FilePassword))
                                {
                                    var isPassword = "Your password for this document is \"" + assignee.FilePassword + "\"";
                                    simultaneousTemplate = simultaneousTemplate.Replace("{{isPassword}}", isPassword);
                                }
                                else
                                {
                                    simultaneousTemplate = simultaneousTemplate.Replace("{{isPassword}}", "");
                                }

                                dbContext.Entry(assignee).State = EntityState.Unchanged;
                                assignee.Status = AssigneeStatus.Sent;
                                await dbContext.SaveChangesAsync();

                                joId = BackgroundJob.Enqueue(() => _mailSender.SendEmail(assignee.Email, simultaneousSubject, simultaneousTemplate));
                            }
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console and rethrown, so the caller or the
                // Hangfire job still sees the failure.
                Console.WriteLine(ex);
                throw;
            }
        }
    }
}
