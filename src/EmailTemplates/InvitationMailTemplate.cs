using System.Net;

namespace e_signature_dotnet.EmailTemplates;

using e_signature_dotnet.src.EmailTemplates;

/// <summary>
/// Builds the invitation e-mail that a team member receives: who invited them, to which
/// organization, the workspaces (departments) and role given, and the link to accept.
/// </summary>
public static class InvitationMailTemplate
{
    public static string GetTemplate(string orgName, string sender, List<string> departments, string role, string url, string orgLogo)
    {
        string htmlTemplate = @"<!DOCTYPE html>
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
          <div style=""text-align: center; margin-bottom: 10px; padding-top: 30px;"">
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Invitation to join {{orgName}}
            </h2>
          </div>

          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              <b>{{sender}}</b> invited you to join <b>{{orgName}}</b> as <b>{{role}}</b>.
            </p>
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              Workspaces: <b>{{departments}}</b>
            </p>
            <a  href=""{{url}}"" class=""cta-button"" style=""font-size: 24px; text-decoration: none; margin: 15px 15px; padding: 10px"">
              <span
                style=""
                  border-radius: 30px;
                  cursor: pointer;
                  background-color: #6179f2;
                  color: white;
                  font-size: 15px;
                  font-weight: 600;
                  padding: 15px;
                ""
              >
                Accept Invitation
              </span>
            </a>
          </div>
      </div>
    </div>
    {{footer}}
  </body>
</html>
";

        htmlTemplate = htmlTemplate.Replace("{{head}}", _layout.head);
        htmlTemplate = htmlTemplate.Replace("{{footer}}", _layout.footer);
        htmlTemplate = htmlTemplate.Replace("{{header}}", _layout.header);
        htmlTemplate = htmlTemplate.Replace("{{sender}}", WebUtility.HtmlEncode(sender));
        htmlTemplate = htmlTemplate.Replace("{{departments}}", WebUtility.HtmlEncode(string.Join(", ", departments)));
        htmlTemplate = htmlTemplate.Replace("{{role}}", WebUtility.HtmlEncode(role));
        htmlTemplate = htmlTemplate.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
        htmlTemplate = htmlTemplate.Replace("{{url}}", WebUtility.HtmlEncode(url));
        htmlTemplate = htmlTemplate.Replace("{{orgLogo}}", orgLogo);

        return htmlTemplate;
    }
}
