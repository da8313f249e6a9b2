/*
 * Supplies the HTML body for a message asking to confirm an organization's deletion. It takes no
 * arguments and does no substitution: the page literal is returned exactly as written, so its
 * {{organizationName}} and {{url}} markers arrive in the result unchanged. Any name or
 * confirmation link has to be written into the returned string afterwards, or the mail shows the
 * raw markers. No state is held, and every call returns the same text.
 */
namespace e_signature_dotnet.src.EmailTemplates;

 

/// <summary>
/// Static, with one static method and no fields, so there is nothing to create or initialise before
/// calling it.
/// </summary>
public  static class OrganizationDeleteToAdmin
{
   	/// <summary>
   	/// Needs no input and only hands back the string the literal produces. Both markers use double
   	/// braces, so any later replacement has to search for {{organizationName}} and {{url}} exactly,
   	/// with matching case.
   	/// </summary>
   	public static string GetTemplate() {


	// The literal opens with a line break and indentation before the doctype and ends with blank
	// lines, because a verbatim string keeps everything between its quotes. At 600px or less, the
	// footer drops from a flex row to stacked blocks without side borders, and .code text shrinks
	// from 32px with 24px letter spacing to 20px with 10px. Header blocks and footer column spans
	// become centred and full width, and the call-to-action link takes 90% width. At 400px and
	// 310px, .userOrg-name narrows to 10em and then 7em. From 600px up, .mobile-stack is hidden
	// and .desktop-view is shown.
	string deleteOrgToAdminTemplate = @"
            <!DOCTYPE html>
<html lang=""en"">
  <head>
    <meta charset=""UTF-8"" />
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"" />
    <title>Organization Delete Request</title>
    <style>
      /* CSS styles for the email template */
      @import url(""https://fonts.googleapis.com/css2?family=Inter&display=swap"");

      :root {
        --primary: #5972f2;
      }
      body {
        font: normal normal normal 16px/16px Inter;
        margin: 0;
        padding: 0;
        background-color: #f1f1f1;
        background: white;
      }

      .container {
        max-width: 580px;
        margin: 0 auto;
        padding: 20px;
      }

      .card {
        border-radius: 25px;
        background-color: white;
        padding: 40px;
        padding-bottom: 10px;
        text-align: center;
        border: 1px solid #7b97f5;
      }

      .card img {
        width: 100px;
      }

      .heading {
        color: #14121e;
        font-family: SF Pro Display;
        font-size: 24px;
        font-style: normal;
        font-weight: 600;
        line-height: normal;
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
        background-color: #4a73f1;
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

      h6 {
        color: #14121e;
        opacity: 0.6;
        font-size: 12px;
      }

      .code {
        color: #14121e;
        font-size: 32px;
        letter-spacing: 24px;
      }
      .footer-a {
  border-right: 1px solid rgba(114, 113, 120, 0.5);
  height: 16px;
  padding-right: 52px;
  margin-right: 30px;
}
.footer-b {
  border-right: 1px solid rgba(114, 113, 120, 0.5);
  height: 16px;
  padding-right: 52px;
  margin-right: 30px;
}
      .logo {
        width: 100%;
        margin-bottom: 20px;
        text-align: center;
        margin-left: 0px;
      }
      .footer {
  display: flex;
  font-size: 12px;
  font-weight: 400;
  margin-left: 20px;
  margin-right: 20px;
}
      @media only screen and (max-width: 600px) {
        .container {
          margin: 0;
        }
        .footer {
          display: block;
          justify-content: center;
	margin-left: 40px;
        margin-right: 40px;
        }
        .footer-a {
          padding-right: 0px;
          margin-bottom: 5px;
          border-right: none;
          margin-right: 0px;
        }
        .footer-b {
          padding-right: 0px;
          margin-bottom: 10px;
          border-right: none;
          margin-right: 0px;
        }

        .code {
          font-size: 20px;
          letter-spacing: 10px;
        }
        .social-icon {
          margin-right: 5px;
        }
      }

        /* Mobile-specific styles */

        @media only screen and (max-width: 400px) {
            .userOrg-name {
                width: 10em;
            }
        }

        @media only screen and (max-width: 310px) {
            .userOrg-name {
                width: 7em;
            }
        }
        
      @media only screen and (max-width: 600px) {
        .header-container {
          display: block !important;
          text-align: center !important;
        }
        .org-header {
          float: none !important;
          width: 100% !important;
          text-align: center !important;
          margin-bottom: 15px !important;
        }
        .powered-by {
          float: none !important;
          text-align: center !important;
        }
        .main-container {
          padding: 15px !important;
        }
        .cta-button {
          width: 90% !important;
          margin: 0 auto !important;
          display: block !important;
        }
        .footer-columns span {
          display: block !important;
          width: 100% !important;
          text-align: center !important;
          margin-bottom: 15px !important;
        }
        .user-info {
          padding: 0 15px !important;
        }
        .email-message {
          padding: 0 15px !important;
          margin-top: 15px !important;
        }
      }

    @media screen and (min-width: 600px) {
        .mobile-stack { display: none !important; }
        .desktop-view { display: block !important; max-width: none !important; overflow: visible !important; }
      }
    </style>
  </head>
  <body>
    <div class=""container"">
      <div class=""header-container"" class=""logo"">
        <img
          src=""https://storage.googleapis.com/evderio-public-bucket/Mail/e-blue-logo.png""
        />
      </div>
      <div class=""card""  class=""main-container""> 
        <img
          src=""https://storage.googleapis.com/evderio-public-bucket/Mail/organization-deletion.png""
        />
        <h2 class=""heading"">Organization Deletion Confirmation</h2>
        <p class=""description"">
          Here is your organization
          ""<b>{{organizationName}}</b>"" deletion request:
        </p>
        <a href=""{{url}}"" class=""cta-button"" style=""color: #5972f2"">Confirm Deletion</a>
        <p>
          Please click the above button to confirm you want to delete the organization.
          Please note that all documents stored in the organization will also be
          deleted.
        </p>
      </div>
      <div class=""company-info"">
        <div style=""font-weight: 400; font-size: 14px; color: #14121e"">
          <p>This email was sent by <b>EvdeRio</b>.</p>
          <p>
            Please do not reply to this email. We cannot accept electronic
            replies to this email address.
          </p>
        </div>
        <p style=""font-size: 14px; font-weight: 600; color: #6179f2"">
          <strong>Get In Touch</strong>
        </p>
        <div class=""footer"">
          <div class=""footer-a"">+1 555 000 5555</div>
          <div class=""footer-b"">www.evderio.com</div>
          <div class=""social"">
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://storage.googleapis.com/evderio-public-bucket/Mail/new-facebook.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://storage.googleapis.com/evderio-public-bucket/Mail/new-twitter.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://storage.googleapis.com/evderio-public-bucket/Mail/new-linkedin.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://storage.googleapis.com/evderio-public-bucket/Mail/new-instagram.png""
              />
            </a>
          </div>
        </div>
      </div>
    </div>
  </body>
</html>

";
				// Returned untouched: {{organizationName}} sits in bold, inside quotes, in the
				// description paragraph, and {{url}} is the href of the Confirm Deletion link.
				// Replacing {{url}} with abc, for example, gives that link href="abc".
				return deleteOrgToAdminTemplate;
	}
}
