using System;
using System.Net;

namespace e_signature_dotnet.EmailTemplates;

using e_signature_dotnet.src.EmailTemplates;

/// <summary>
/// The mail to a recipient of an in-progress copy; the copy itself goes as an attachment.
/// </summary>
public static class InProgressTemplate
{
    public static string GetTemplate(string docName, string orgName, string signUrl, string emailMessage, string orgLogo, string fromUserName, string fromWorkspaceName, string workSpaceEmail)
    {
        string htmlTemplate = @"<!DOCTYPE html>
<html>
  {{head}}
  <body style=""background-color: #f5f6fb; margin: 0; padding: 20px"">
    {{header}}
    <div class=""main-container"" style=""max-width: 650px; margin: 0 auto; background-color: white; position: relative; border-radius: 8px;"">
      <div style=""padding: 0 15px;"">
          <div style=""text-align: center; margin-bottom: 10px; padding-top: 30px;"">
            <h2 style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600"">
              Document in Progress
            </h2>
          </div>
          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              The document <b>{{docName}}</b> is in progress. Its current copy is attached for your review.
            </p>
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">{{isPassword}}</p>
          </div>
      </div>
      <div style=""padding: 0 15px; margin-top: 20px;"">
        <div class=""user-details"">
          <span class=""user-name"">{{fromUserName}}</span>
          <span class=""user-org"" style=""white-space: nowrap;"">{{fromWorkspaceName}} | {{orgName}}</span>
          <span style=""font-size:14px; color:#555; display:block;""> {{workSpaceEmail}}</span>
        </div>
      </div>
      <div class=""email-message"" style=""padding: 0 15px;"">
        {{emailMessage}}
      </div>
    </div>
    {{footer}}
  </body>
</html>
";

        htmlTemplate = htmlTemplate.Replace("{{head}}", _layout.head);
        htmlTemplate = htmlTemplate.Replace("{{footer}}", _layout.footer);
        htmlTemplate = htmlTemplate.Replace("{{header}}", _layout.header);
        htmlTemplate = htmlTemplate.Replace("{{fromUserName}}", WebUtility.HtmlEncode(fromUserName));
        htmlTemplate = htmlTemplate.Replace("{{fromWorkspaceName}}", WebUtility.HtmlEncode(fromWorkspaceName));
        htmlTemplate = htmlTemplate.Replace("{{workSpaceEmail}}", WebUtility.HtmlEncode(workSpaceEmail));
        htmlTemplate = htmlTemplate.Replace("{{docName}}", WebUtility.HtmlEncode(docName));
        htmlTemplate = htmlTemplate.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
        htmlTemplate = htmlTemplate.Replace("{{signUrl}}", WebUtility.HtmlEncode(signUrl));
        htmlTemplate = htmlTemplate.Replace("{{emailMessage}}", emailMessage);
        htmlTemplate = htmlTemplate.Replace("{{orgLogo}}", orgLogo);

        return htmlTemplate;
    }
}
