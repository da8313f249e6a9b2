/*
 * Builds the HTML body announcing that an organization was deleted. A page literal with {{head}},
 * {{header}}, {{footer}} and {{orgName}} markers is filled in a fixed order: first with the shared
 * pieces read from _layout, then with the per-call values. Each Replace returns a new string that
 * is reassigned. System.Net is imported for the HTML encoding of the name.
 */
using System;
using System.Net;

namespace e_signature_dotnet.src.EmailTemplates;

public static class OrganizationDeleteTemplate {
	public static string GetTemplate(string orgName, string orgLogo) {


// In this verbatim, non-interpolated literal, doubled quotes become single ones and the {{...}}
// markers stay as plain text. The HTML comments inside it are part of the string and go out with
// the page.
string deleteOrgTemplate = @"<!DOCTYPE html>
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
            <!-- <h1 style=""color: #333; margin: 0 0 10px 0; font-size: 24px;"">2FA Disable Template</h1> -->
            <div style=""margin-bottom: 10px"">
              <img src=""https://storage.googleapis.com/evderio-public-bucket/new-mail/org-deletion-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Organization Deleted Successfully
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px;margin: 0 10px 15px 10px;"">
              Please note that the organization:
              <span style=""font-weight: 600""> {{orgName}} </span> and its related
              workspaces, users, templates, documents, reports, KPIs, and any other
              related information have been deleted.
            </p>

            <p
              style=""
                color: #727178;
                font-size: 12px;
                font-weight: 400;
                margin: 0 10px 15px 10px;""
            >
              If you did not perform this action and you need to recover your data,
              please contact our support team as soon as possible.
            </p>
          </div>
      </div>
      <table width=""100%"" cellspacing=""0"" cellpadding=""0"">
        <tr>
          <td align=""right"">
            <img src=""https://storage.googleapis.com/evderio-public-bucket/new-mail/shadow-icon.png"" alt="""" style=""display: block;"" />
          </td>
        </tr>
      </table>
      <!-- Footer Section -->
    </div>
    {{footer}}
  </body>
</html>
";

// Each layout marker occurs once in the literal, so each of these three calls inserts exactly one
// copy of its layout piece.
deleteOrgTemplate = deleteOrgTemplate.Replace("{{head}}", _layout.head);
deleteOrgTemplate = deleteOrgTemplate.Replace("{{footer}}", _layout.footer);
deleteOrgTemplate = deleteOrgTemplate.Replace("{{header}}", _layout.header);
// Encoding keeps markup characters in a name from changing the page, for example "A&B <Ltd>"
// becomes "A&amp;B &lt;Ltd&gt;". Swapping this line with a layout line would leave any {{orgName}}
// marker in the layout unreplaced.
deleteOrgTemplate = deleteOrgTemplate.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
// The page literal has no {{orgLogo}} marker, so this line changes the result only when one of the
// inserted layout pieces carries one. The logo value goes in as given, without encoding.
deleteOrgTemplate = deleteOrgTemplate.Replace("{{orgLogo}}", orgLogo);
		return deleteOrgTemplate;
	}
}
