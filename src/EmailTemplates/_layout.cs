/*
 * Holds the shared HTML fragments that the email templates splice into their own pages with
 * string.Replace: a head with responsive CSS, a branded header, a fixed footer and a six-cell OTP
 * table. The fragments carry no values of their own, but header carries {{orgLogo}} and
 * {{orgName}} and otpTable carries {{OTP_1}} to {{OTP_6}}, so a template must replace those after
 * splicing. The class names defined in head are what the header, footer, OTP table and reminder
 * body rely on for their mobile layouts, so renaming a class in one place requires renaming it in
 * the other.
 */
namespace e_signature_dotnet.src.EmailTemplates
{
    /// <summary>
    /// The fields are public, static and not readonly, so they act as process-wide shared state:
    /// assigning a new value to one changes every email built after that, in every template that
    /// uses it.
    /// </summary>
    public static class _layout
    {
         /// <summary>
         /// Style block shared by every email. The base rules hide .mobile-header and show
         /// .desktop-header; the max-width 600px query reverses that and stacks the footer columns
         /// and the CTA button, and the 480, 400 and 310px queries shrink the OTP digits and the
         /// sender details. On a 375px screen the 600, 480 and 400px rules all match, and where
         /// they overlap the later rule wins, so .user-name ends at 15px; at 300px the 310px rule
         /// also matches and it drops to 14px. Under 480px each .otp-digit shrinks from 64px to
         /// 35px, with 15px text.
         /// </summary>
         public static string head = @"<head>
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
    <style type=""text/css"">
      /* Mobile-specific styles */
        .mobile-header { display: none; }
        .desktop-header { display: block; }
  
        .header-container {
            white-space: normal !important;
            text-align: center !important;
            max-width: 650px;
        }  
        .orgname {
            display: flex;
            align-items: center; /* Ensures vertical centering */
            height: 100%; /* Takes full container height */
            gap: 10px;
        }
  
        .orgname img {
            width: 50px;
            height: 50px;
            border-radius: 50%;
            object-fit: cover;
            display: block; /* Removes inline spacing */
            align-self: center; /* Extra alignment assurance */
            margin-right: 2px;
            padding-right: 2px;
        }
  
        .orgname span {
            line-height: 50px; /* Prevents text height issues */
            padding-left: 6px; /* Visual fine-tuning */
        }
    
        .otp-table {
            margin: 0 auto;
            border-spacing: 0;
            border-collapse: collapse;
          }
  
          .otp-digit {
            width: 64px;
            height: 64px;
            background-color: #f5f6fb;
            border-radius: 15px;
            text-align: center;
            font-size: 24px;
            font-weight: 600;
            font-family: Arial, sans-serif;
            padding: 0 4px;
            padding-top: 18px !important; /* Top padding only */
          }
  
          .user-avatar-container {
            margin-right: 8px;
            padding-right: 2px;
          }
  
          .user-avatar {
            width: 40px;
            height: 40px;
            border-radius: 50%;
          }
  
          .user-details {
            display: inline-block;
            vertical-align: middle;
            flex: 1;
          }
  
          .user-name {
            font-size: 16px;
            font-weight: 600;
            display: block;
            white-space: nowrap;
            overflow: hidden;
            text-overflow: ellipsis;
          }
  
          .user-org {
            color: #15152999;
            font-size: 14px;
            opacity: 0.8;
            display: block;
            white-space: nowrap;
            overflow: hidden;
            text-overflow: ellipsis;
          }
  
          .email-message {
            margin-top: 15px;
            clear: both;
          }
  
        @media only screen and (min-width: 601px) {
            .mobile-header {
              display: none !important;
            }
            .desktop-header {
              display: block !important;
            }
        }

        @media only screen and (max-width: 600px) {
            .userOrg-name {
                width: 28em;
            }
            .orgname img {
                width: 35px;
                height: 35px;
            }
            .orgname span {
                line-height: 35px; /* Prevents text height issues */
                padding-left: 6px; /* Visual fine-tuning */
            }
            .header-container {
              white-space: normal !important;
              text-align: center !important;
              max-width: 650px;
            }
            .org-header {
                float: none !important;
                width: 100% !important;
                text-align: center !important;
                margin-bottom: 15px !important;
            }
            .mobile-header > div {
              float: none !important;
              display: block !important;
              text-align: center !important;
              margin: 0 auto 15px auto !important;
            }
    
            .mobile-header table {
              float: none !important;
              margin: 0 auto !important;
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
            .mobile-header { 
              display: block !important; 
              text-align: center;
            }
    
            .desktop-header { 
              display: none !important; 
            }
    
            .user-avatar-container {
              margin: 0 auto 10px auto;
              text-align: center;
            }
    
            .user-details {
              display: block;
            }
    
            .user-name,
            .user-org {
              white-space: normal;
              text-overflow: clip;
            }
    
            .email-message {
              padding: 0 15px;
              margin-top: 15px;
            }
        }

        /* Mobile Overrides */
        @media screen and (max-width: 480px) {
            .otp-digit {
                width: 35px !important;
                height: 35px !important;
                font-size: 15px !important;
                padding: 0 2px !important;
                padding-top: 12px !important; /* Reduced top padding for mobile */
            }
            .user-avatar {
              height: 35px;
              width: 35px;
            }
    
            .user-name {
              font-size: 15px;
            }
    
            .user-org {
              font-size: 13px;
            }
            .email-message {
              padding: 0 15px;
              margin-top: 15px;
            }
        }

        @media only screen and (max-width: 400px) {
            .userOrg-name {
                width: 21em;
            }
    
            .user-avatar {
              width: 35px;
              height: 35px;
            }
    
            .user-name {
              font-size: 15px;
            }
    
            .user-org {
              font-size: 13px;
            }
            .email-message {
              padding: 0 15px;
              margin-top: 15px;
            }
        }

        @media only screen and (max-width: 310px) {
            .userOrg-name {
                width: 14em;
            }
            .user-info {
              max-width: 14em;
            }
    
            .user-name {
              font-size: 14px;
            }
    
            .user-org {
              font-size: 12px;
            }
            .email-message {
              padding: 0 15px;
              margin-top: 15px;
            }
        }

        /* ===== OUTLOOK FALLBACK ===== */
          .user-table {
            width: 100%;
            border-collapse: collapse;
          }
  
          .user-avatar-cell {
            width: 40px;
            padding-right: 12px;
            vertical-align: middle;
          }
    </style>
  </head>";
         /// <summary>
         /// Closing block placed after the main container: fixed help paragraphs, then a contact
         /// row. It has no placeholders, so a template can replace {{footer}} at any point in its
         /// sequence without a later fill step. The contact row holds three inline-block spans of
         /// 30%, 30% and 40% width, which add up to the full row; white-space: nowrap on their
         /// container keeps them on one line on wide screens, and under 600px the .footer-columns
         /// span rule in head turns every span into a full-width centred block, so they stack.
         /// </summary>
         public static string footer = @"<div
      style=""
        max-width: 650px;
        margin: 0 auto;
        border-bottom: 1px solid #cfd5f5;
        padding-top: 10px;
      ""
    >
    <p style=""color: #707070; font-size: 14px"">
            <span
              style=""
                color: #151529;
                font-size: 14px;
                font-weight: 600;
                line-height: 20px;
              ""
              >Need to Contact the Sender Directly?</span
            ><br />
            <span style=""line-height: 20px""
              >If enabled, you can contact the sender directly by replying to this
              email and replacing our “no-reply@evderio.example” with the sender’s
              email indicated above.</span
            >
       </p>
      <p style=""color: #707070; font-size: 14px"">
        <span
          style=""
            color: #151529;
            font-size: 14px;
            font-weight: 600;
            line-height: 20px;
          ""
          >About EvdeRio</span
        ><br />
        <span style=""line-height: 20px""
          >Efficiently sign and manage your documents digitally with EvdeRio.
          Our secure, legally binding, and user-friendly platform ensures you
          can handle transactions professionally—whether you’re at the office,
          home, or on the move.</span
        >
      </p>
      <!-- margin-bottom: 40px; -->
      <p style=""color: #707070; font-size: 14px"">
        <span
          style=""
            color: #151529;
            font-size: 14px;
            font-weight: 600;
            line-height: 20px;
          ""
          >Confidentiality Notice</span
        ><br />
        <span style=""line-height: 20px""
          >This email is intended solely for the designated recipient(s) and
          contains privileged information. Do not share this email. If you need
          to share or delegate signing responsibilities, please request the
          sender to enable these features within the system.</span
        >
      </p>
      <p style=""color: #707070; font-size: 14px"">
        <span
          style=""
            color: #151529;
            font-size: 14px;
            font-weight: 600;
            line-height: 20px;
          ""
          >Need Help with the Document?</span
        ><br />
        <span style=""line-height: 20px""
          >For any questions or modifications to the document, such as
          downloading, revising, or sharing, utilize the built-in features under
          the “Options” tab or contact the sender directly through the built-in
          chat to enable these features.</span
        >
      </p>

      
      <p style=""color: #707070; font-size: 14px"">
        <span
          style=""
            color: #151529;
            font-size: 14px;
            font-weight: 600;
            line-height: 20px;
          ""
          >How to Use Our System?</span
        ><br />
        <span style=""line-height: 20px""
          >For assistance with signing a document or using available features,
          please consult our “How-To” guides in the EvdeRio Resources
          Center.</span
        >
      </p>
      <p style=""color: #707070; font-size: 14px"">
        <span
          style=""
            color: #151529;
            font-size: 14px;
            font-weight: 600;
            line-height: 20px;
          ""
          >Application Support</span
        ><br />
        <span style=""line-height: 20px""
          >If you encounter technical issues, please contact us through our
          support page or directly using the contact information provided
          below.</span
        >
      </p>
      <p style=""color: #707070; font-size: 14px"">
        <span
          style=""
            color: #151529;
            font-size: 14px;
            font-weight: 600;
            line-height: 20px;
          ""
          >Interested in Using EvdeRio for Your Business?</span
        ><br />
        <span style=""line-height: 20px""
          >To learn more about our services, please visit our website or contact
          our sales team using the contact information listed below.</span
        >
      </p>
    </div>
    <div class=""footer-columns""
      style=""
        max-width: 650px;
        gap: 0.5rem;
        margin: 0 auto;
        padding-top: 10px;
        font-size: 14px;
        margin-top: 10px;
      ""
    >
      <div style=""text-align: center"">
        <span
          >Powered by
          <span style=""color: #6179f2; cursor: pointer; font-weight: 600""
            >MelmeNo</span
          ></span
        >
      </div>
      <div
        style=""
          margin-top: 15px;
          white-space: nowrap;
          text-align: justify;
          width: 100%;
        ""
      >
      <span style=""display: inline-block; text-align: left; width: 30%"">
        <span>
            <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/phone-icon.png"" alt="""" />
            &nbsp;(555)010-0100
        </span>
      </span>
      <span style=""display: inline-block; text-align: center; width: 30%"">
        <span>
            <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/at-icon.png"" alt="""" />
            &nbsp;
            sales@melmeno.example
        </span>
      </span>
      <span style=""display: inline-block; text-align: right; width: 40%"">
        <span>
            <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/mail-icon.png"" alt="""" />
            &nbsp;
            app-support@melmeno.example
        </span>
      </span>
      </div>
    </div>";
        /// <summary>
        /// Branded header drawn twice, as a mobile copy and a desktop copy, each with its own
        /// {{orgLogo}} image and {{orgName}} span, so one Replace per placeholder fills both. The
        /// mobile copy has an inline display: none, and only the !important display: block in the
        /// max-width 600px rules, here and in head, can override an inline style; that is how the
        /// two copies swap at 600px. The [if mso] comments give Outlook for Windows only the light
        /// logo, while other clients get both logos, and the prefers-color-scheme: dark rule hides
        /// the light one and shows the dark one.
        /// </summary>
        public static string header = @"<div class=""header-container"" style=""
        max-width: 650px; 
        margin: 0 auto; 
        margin-bottom: 2px; 
        white-space: nowrap;
        overflow: hidden;
        "">
  <!-- Mobile Version -->
  <div class=""mobile-header"" style=""display: none; max-width: 100%;"">
    <!-- Powered By on TOP -->
    <div style=""text-align: center; margin-bottom: 15px;"">
      <p style=""color: #151529; font-size: 12px; font-weight: 400; margin: 0; opacity: 0.6;"">Powered By</p>
      <!--[if mso]>
      <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/briteren-logo.png"" height=""24"" width=""97"" alt="""" style=""display: block; margin: 0 auto;"">
      <![endif]-->
      <!--[if !mso]><!-->
      <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/briteren-logo.png"" height=""24"" width=""97"" alt="""" style=""display: block; margin: 0 auto;"" class=""light-logo"">
      <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/briteren-logo-dark.png"" height=""24"" width=""97"" alt="""" style=""display: none; margin: 0 auto;"" class=""dark-logo"">
      <!--<![endif]-->
    </div>
    <!-- Org Info on BOTTOM -->
    <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""margin: 0 auto;"">
      <tr>
        <td style=""vertical-align: middle; padding-top: 0;"">
          <div class=""orgname"" style=""display: flex; align-items: center;"">
            <img src=""{{orgLogo}}"" alt="""" style=""height:35px; margin-right: 8px;"">
            <span style=""font-size: 14px; color: #151529;"">{{orgName}}</span>
          </div>
        </td>
      </tr>
    </table>
  </div>

  <!-- Desktop Version -->
  <div class=""desktop-header"" style=""display: block;"">
    <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""float: left;"">
      <tr>
        <td style=""vertical-align: middle;"">
          <div class=""orgname"" style=""display: flex; align-items: center;"">
            <img src=""{{orgLogo}}"" alt="""" style=""height:40px; margin-right: 8px;"">
            <span style=""font-size: 14px; color: #151529;"">{{orgName}}</span>
          </div>
        </td>
      </tr>
    </table>
    <div style=""float: right; vertical-align: middle;"">
      <p style=""color: #151529; font-size: 12px; font-weight: 400; margin: 0; opacity: 0.6;"">Powered By</p>
      <!--[if mso]>
      <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/briteren-logo.png"" height=""24"" width=""97"" alt="""" style=""display: block; margin-left: auto;"">
      <![endif]-->
      <!--[if !mso]><!-->
      <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/briteren-logo.png"" height=""24"" width=""97"" alt="""" style=""display: block; margin-left: auto;"" class=""light-logo"">
      <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/briteren-logo-dark.png"" height=""24"" width=""97"" alt="""" style=""display: none; margin-left: auto;"" class=""dark-logo"">
      <!--<![endif]-->
    </div>
  </div>
</div>

<style>
  @media only screen and (max-width: 600px) {
    .mobile-header { display: block !important; }
    .desktop-header { display: none !important; }
  }

  @media (prefers-color-scheme: dark) {
    .light-logo { display: none !important; }
    .dark-logo { display: block !important; }
  }
</style>";
         /// <summary>
         /// Six-cell passcode row whose {{OTP_1}} to {{OTP_6}} placeholders are filled one
         /// character each by the loop in WorkspaceCreationOtp over i = 0 to 5. The cell count and
         /// the loop count must match: a seventh cell would keep its placeholder as literal text,
         /// and a loop step past 6 would find no matching placeholder. The cells use the .otp-digit
         /// class from head, so they render as 64px boxes (35px under 480px) only when head is
         /// spliced into the same page. role="presentation" tells screen readers the table is for
         /// layout, not data.
         /// </summary>
         public static string otpTable = @"<table class=""otp-table""
          role=""presentation""
        >
          <tr>
            <td style=""text-align: center"">
              <div class=""otp-digit"">
                {{OTP_1}}
              </div>
            </td>
            <td style=""text-align: center"">
              <div class=""otp-digit"">
              {{OTP_2}}
              </div>
            </td>
            <td style=""text-align: center"">
              <div class=""otp-digit"">
              {{OTP_3}}
              </div>
            </td>
            <td style=""text-align: center"">
              <div class=""otp-digit"">
              {{OTP_4}}
              </div>
            </td>
            <td style=""text-align: center"">
              <div class=""otp-digit"">
              {{OTP_5}}
              </div>
            </td>
            <td style=""text-align: center"">
              <div class=""otp-digit"">
              {{OTP_6}}
              </div>
            </td>
          </tr>
        </table>";
    }
}
