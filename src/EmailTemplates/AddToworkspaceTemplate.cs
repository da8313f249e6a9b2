/*
 * Builds the HTML body of an invitation email that asks a recipient to join a workspace.
 * GetTemplate holds a fixed page with two single-brace placeholders. It fills the workspace name
 * as HTML-encoded text, then builds the Accept link by appending workspace, recipient,
 * organization and role values to a base URL as a query string. The method is static and keeps no
 * state, so each call returns a freshly built string.
 */
using System.Net;

namespace e_signature_dotnet.src.EmailTemplates
{
    /// <summary>
    /// Holds only the static GetTemplate method; no instance state is used.
    /// </summary>
    public class AddToWorkspaceTemplate
    {
        public static string GetTemplate(string resetPasswordUrl, int workspaceId, string workspaceName, int org, string email, string role)

        {
            // This is a verbatim literal, so doubled quotes stand for one quote and the CSS braces
            // are plain text. Placeholders are found by exact string Replace, not by formatting,
            // which is why the stylesheet braces need no escaping. The tokens {workspacename} and
            // {resetPasswordUrl} are single-braced and case-sensitive, so renaming a token here
            // needs the same change in the Replace calls below.
            string template = @"
               <html>
                <head>
                <title>Email Template</title>
  <style>
    /* CSS styles for the email template */
    @import url('https://fonts.googleapis.com/css2?family=Inter&display=swap');

    :root {
      --primary: #5972F2;
    }
    body {
      font: normal normal normal 16px/16px Inter;

      margin: 0;
      padding: 0;
      background-color: #f1f1f1;
      background: white;
    }

    .container {
      max-width: 463px;
      margin: 0 auto;
      padding: 20px;
    }

    .card {
      border-radius: 25px;
      background-color: white;
      padding: 40px;
      padding-bottom: 10px;
      text-align: center;
      border: 1px solid #7B97F5;
    }

    .card img {
      width: 100px;
    }

    .heading {
      font-size: 24px;
      font-weight: bold;
      margin-top: 15px;
      margin-bottom: 5px;
    }
    
    .subheading {
      font-size: 16px;
      margin-top: 14px;
      margin-bottom: 5px;
      color: var(--primary);
    }

    .description {
      margin-top: 24px;
     line-height: 1.5rem;
    }

    .button {
      background-color: #4A73F1;
      color: #ffffff;
      display: inline-block;
      padding: 18px 20px;
      border-radius: 43px;
      text-decoration: none;
      margin-top: 20px;
    }

    .company-info {
      text-align: center;
      margin-top: 30px;
    }

    .grid-container {
      display: grid;
      grid-template-columns: 50% 50%;
      box-sizing: border-box;
      margin: 15px 0px;

  }


  .social-icon {
      width: 24px;
      margin-right: 10px;
      text-decoration: none;
  }
    h6{
      color: #14121E;
      opacity: 0.6;
    font-size: 12px;
    }
  </style>
</head>
<body>
  <div class=""container"">
    <h3 style=""text-align:center; margin-bottom:5px;color:#5A7DEC"">eSignature</h3>
    <div class=""card"">
       <img src='https://icon-library.com/images/invitation-icon/invitation-icon-1.jpg'>
      <h2 class=""heading"">Invitation to Workspace</h2>
      
      <p class=""description""> Click the below button to add in the workspace .</p>
       <p class=""description""> Workspacename: {workspacename}.</p>
      <a href=""{resetPasswordUrl}""><button>Accept</button></a>
      <h6>*If you are not intrested in adding  you can safely ignore this email.</h6>
    </div>
    <div class=""company-info"">
      <p style=""font-size: 14px;
    font-weight: 500;"">Get in Touch with us at <strong>support@esignature.example</strong> or <strong>+1555 000 5555</strong>.</p>
    <p style=""font-size: 14px;
    font-weight: 500;"">To find out more, please visit <strong>www.esignature.example</strong></p>
    <p style=""font-size: 14px;
    font-weight: 500;margin-top: 50px;"">Download <strong>eSignature</strong> app for iOS and Android devices</p>
     
 
    <div class=""grid-container"">
      <div style=""display: flex;justify-content:end;padding-right:5px;""><img style=""width: 150px;height:40px;border-radius:24px;cursor: pointer;""
              src=""SVG/google-play.png""></div>
      <div style=""display: flex;justify-content:start;padding-left:5px;""><img style=""width: 150px;height:40px;border-radius:24px;cursor: pointer;"" src=""SVG/app-store.png"">
      </div>
  </div>
 <div class=""social"">
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://cdn.mail-assets.example/Mail/new-facebook.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://cdn.mail-assets.example/Mail/new-twitter.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://cdn.mail-assets.example/Mail/new-linkedin.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://cdn.mail-assets.example/Mail/new-instagram.png""
              />
            </a>
          </div>
    </div>
  </div>
</body>
</html>";
            // Encoding the name makes characters such as '<' or '&' show as text instead of being
            // read as markup; for example "R&D" becomes "R&amp;D".
            template = template.Replace("{workspacename}", WebUtility.HtmlEncode(workspaceName));
            // The whole link is HTML-encoded for the href attribute, which turns each "&" into
            // "&amp;"; a mail client decodes this back, so the browser receives the plain query
            // string. The email and role values are URL-encoded, so characters such as "+" or
            // "&" in them keep their meaning as part of the value.
            template = template.Replace("{resetPasswordUrl}", WebUtility.HtmlEncode(resetPasswordUrl + "?Workspaceid=" + workspaceId.ToString() + "&Assigneemail=" + WebUtility.UrlEncode(email) + "&OrganizationId=" + org.ToString() + "&Role=" + WebUtility.UrlEncode(role)));
            // No other placeholder remains in the page after the two replacements, so the string
            // is complete.
            return template;

        }
    }
}
