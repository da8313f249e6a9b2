/*
 * Renders the notice sent when a document is started for a set of recipients. The body literal is
 * wrapped with the shared head, header and footer fragments from _layout. User-supplied text is
 * then HTML-encoded and dropped into named {{...}} tokens, and the recipient list is built as a
 * run of <li> items. All the work is a chain of string replacements on one local string, with no
 * state shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Net;
using e_signature_dotnet.DTO;
using e_signature_dotnet.src.EmailTemplates;

namespace e_signature_dotnet.EmailTemplates
{
    public static class NotifyRecipientTemplate
    {
        /// <summary>
        /// recipients must be non-null, because it is enumerated directly; an empty list renders
        /// the Recipients heading over an empty &lt;ul&gt;. orgLogo is inserted as given, while the
        /// other text arguments are encoded.
        /// </summary>
        public static string GetTemplate(string orgName, string docTitle, List<NewRecipientDto> recipients, string fromUserName, string fromWorkspaceName, string orgLogo)
        {
            string template = @"<!DOCTYPE html>
<html>
  {{head}}
  <body style=""background-color: #f5f6fb; margin: 0; padding: 20px"">
    {{header}}
  
    <div class=""main-container""
      style=""
        max-width: 650px;
        margin: 0 auto;
        background-color: white;
        position: relative;
        border-radius: 8px;
      ""
    >
      <div style=""padding: 0 15px;"">
          <div style=""text-align: center; margin-bottom: 30px; padding-top: 30px;"">
            <div style=""margin-bottom: 10px"">
              <img src=""https://storage.googleapis.com/ez-signdocu-public-bucket/new-mail/initiated-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Document Initiated
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px"">
            <p
              style=""
                color: #151529;
                font-size: 15px;
                margin: 0 0 15px 0;
                padding-bottom: 20px;
              ""
            >
            The document: <span style=""font-weight: 600;"" >
                {{docTitle}}
            </span> has been initiated for the recipients listed below.
            </p>
          </div>
          <div style=""font-size: 24px; padding: 0 30px; border-bottom: 1px solid lightgray;"">
            <h2 style=""font-size: 18px; font-weight: 600"">Recipients</h2>
            <ul
              style=""
                font-size: 15px;
                font-weight: 600;
                gap: 1rem;
                color: #151529;
              ""
            >
              {{recipientsList}}
            </ul>
          </div>
          <div style=""margin-top: 20px; padding: 0 30px;"">
            <div style=""display: inline-block; vertical-align: middle;"">
              <img width=""40"" height=""40"" src=""https://storage.googleapis.com/ez-signdocu-public-bucket/new-mail/user-icon.png"" alt="""" />
            </div>
            <div style=""display: inline-block; vertical-align: middle; margin-left: 8px;"">
              <span style=""font-size: 16px; font-weight: 600; display: block;"">{{fromUserName}}</span>
              <span style=""color: #15152999; font-size: 14px; opacity: 0.8; display: block; margin-top: 2px;"">
                {{fromWorkspaceName}}
              </span>
            </div>
          </div>
      </div>
      <table width=""100%"" cellspacing=""0"" cellpadding=""0"">
        <tr>
          <td align=""right"">
            <img src=""https://storage.googleapis.com/ez-signdocu-public-bucket/new-mail/shadow-icon.png"" alt="""" style=""display: block;"" />
          </td>
        </tr>
      </table>
      <!-- Footer Section -->
    </div>
    {{footer}}
  </body>
</html>
";
            // The list is built before any replacement so the finished markup goes in with one
            // Replace. Name and Email are each HTML-encoded, so a name such as "A & B" appears as
            // "A &amp; B". Recipients keep list order, and a duplicate entry is listed twice.
            var recipientsList = "";
            foreach (var recipient in recipients)
            {
                recipientsList += $@"
          <li style=""padding-bottom: 10px;"">
            {WebUtility.HtmlEncode(recipient.Name)}
            <span style=""font-weight: 400; opacity: 0.6"">
              - {WebUtility.HtmlEncode(recipient.Email)}
            </span>
          </li>";
            }
            // The layout fragments go in first so that any {{orgName}} or {{orgLogo}} tokens they
            // may carry are filled by the replacements that follow. The body literal itself holds
            // neither token, so moving these three lines after those replacements would leave any
            // such tokens in the output.
            template = template.Replace("{{head}}", _layout.head);
            template = template.Replace("{{footer}}", _layout.footer);
            template = template.Replace("{{header}}", _layout.header);
            template = template.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
            template = template.Replace("{{docTitle}}", WebUtility.HtmlEncode(docTitle));
            template = template.Replace("{{fromUserName}}", WebUtility.HtmlEncode(fromUserName));
            template = template.Replace("{{fromWorkspaceName}}", WebUtility.HtmlEncode(fromWorkspaceName));
            // Inserted without encoding because its content is meant to be markup; the user text
            // inside it was already encoded in the loop.
            template = template.Replace("{{recipientsList}}", recipientsList);
            template = template.Replace("{{orgLogo}}", orgLogo);
            return template;
        }
    }
}
