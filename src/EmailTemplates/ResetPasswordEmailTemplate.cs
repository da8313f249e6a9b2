/*
 * Produces the HTML document for the reset-password mail: an app title, a fixed-size card with
 * heading, icon, message, button and a small note, then a contact block with one inline SVG icon
 * followed by a row of four image icons. GetTemplate returns its raw literal as written: the
 * literal holds no tokens, and no replacement or encoding runs. Unlike the payment templates, most
 * attributes use single quotes, and the narrow-screen media query only resets the container
 * margin, leaving the contact block's layout unchanged.
 */
namespace e_signature_dotnet.EmailTemplates
{
    /// <summary>
    /// Static class with no fields or shared state.
    /// </summary>
    public static class ResetPasswordEmailTemplate
    {
        /// <summary>
        /// Everything shown, including the title text, contact lines and link targets, is fixed in
        /// the literal below, so changing any of it means editing that string directly.
        /// </summary>
        public static string GetTemplate(string fullName, string docTitle, string signUrl)
        {
            // Sizing traced through the CSS. .card sets width 500px with 40px padding on each
            // side, and the later 1.5px border overrides the earlier 1px one. With the default
            // content-box sizing, the card's outer width is 500 + 80 + 3 = 583px, while .container
            // caps its content at 500px and .appTitle and .company-info are fixed at 581px. The
            // card's height is fixed at 360px plus 40px top and 10px bottom padding, so its box
            // stays 410px plus border whatever the text length. The mixed single and double quotes
            // need no escaping inside this raw literal.
            var template = """
<!DOCTYPE html>
<html>
  <head>
    <title>Reset Password</title>
    <meta name='viewport' content='width=device-width, initial-scale=1.0'>
    <style>
      @import url('https://v1.fontapi.ir/css/SFProDisplay');
      * {
        font-family: 'SF Pro Display', sans-serif;
      }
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
        max-width: 500px;
        margin: 0 auto;
        padding: 20px;
      }

      .card {
        padding: 40px;
        padding-bottom: 10px;
        text-align: center;
        border: 1px solid #7b97f5;
        width: 500px;
        height: 360px;
        flex-shrink: 0;

        border-radius: 30px;
        border: 1.5px solid #6179f2;
        background: #fff;
      }

      .card img {
        width: 100px;
      }

      .appTitle {
        color: #5972f2;
        font-family: SF Pro Display;
        font-size: 24px;
        font-style: normal;
        font-weight: 600;
        line-height: normal;
        width: 581px;
        text-align: center;
        margin-bottom: 5px;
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
        font-weight: 600;
        line-height: 24px;
        word-wrap: break-word;
      }

      .description {
        margin-top: 10px;
        line-height: 1.5rem;
      }

      .button {
        background-color: #4a73f1;
        display: inline-block;
        padding: 12px 28px;
        border-radius: 43px;
        text-decoration: none;
        margin-top: 10px;
        margin-bottom: 12px;

        color: white;
        font-size: 16px;
        font-family: SF Pro Display;
        font-weight: 600;
        line-height: 24px;
        word-wrap: break-word;
      }

      .company-info {
        text-align: center;
        margin-top: 30px;
        width: 581px;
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
      hr {
        width: 80px;
        border: 1px solid var(--primary);
        margin-top: 17px;
      }
      .btnDescription {
        color: #14121e;
        text-align: center;
        margin-top:14px;
        padding:0;
        font-family: SF Pro Display;
        font-size: 12px;
        font-style: normal;
        font-weight: 400;
        line-height: 24px;
        opacity: 0.6000000238418579;
      }
      /*======================================= media Query====================================== */
      @media only screen and (max-width: 600px) {
        .container {     
            margin: 0px;          
          }
      }
    </style>
  </head>
  <body>
    <div class='container'>
      <h3 class='appTitle'>eSignature</h3>
      <div class='card'>
        <h2 class='heading'>Reset Password</h2>
        <img src='https://tfimarkets.com/wp-content/uploads/2021/08/reset_password_icon.png'>

        <p class='description'>
          Seems like you forgot your password for eSignature. If this is true,
          click below button to reset your password.
        </p>
        <a href='#' class='button' style='display: inline-block'
          >Reset Password</a
        >
        <h6 class='btnDescription'>
          *If you did not forgot your password you can safely ignore this email.
        </h6>
      </div>
      <div class='company-info'>
        <p style='font-size: 14px; font-weight: 400'>
          Get in touch with us at <strong>support@signing-desk.example</strong> or
          <strong>+1 555 000 5555.</strong>
        </p>
        <p style='font-size: 14px; font-weight: 400'>
          To find out more, please visit <strong>www.signing-desk.example</strong>
        </p>

        <div class='social-icons-container'>
          <a href='#' class='social-icon'>
            <svg
              xmlns='http://www.w3.org/2000/svg'
              width='24'
              height='24'
              viewBox='0 0 24 24'
              fill='none'
            >
              <path
                d='M12 2.5C9.48044 2.5 7.06408 3.50089 5.28249 5.28249C3.50089 7.06408 2.5 9.48044 2.5 12C2.5 14.5196 3.50089 16.9359 5.28249 18.7175C7.06408 20.4991 9.48044 21.5 12 21.5C14.5196 21.5 16.9359 20.4991 18.7175 18.7175C20.4991 16.9359 21.5 14.5196 21.5 12C21.5 9.48044 20.4991 7.06408 18.7175 5.28249C16.9359 3.50089 14.5196 2.5 12 2.5Z'
                fill='#039BE5'
              />
              <path
                d='M13.286 14.518H15.7445L16.1305 12.0205H13.2855V10.6555C13.2855 9.618 13.6245 8.698 14.595 8.698H16.1545V6.5185C15.8805 6.4815 15.301 6.4005 14.206 6.4005C11.9195 6.4005 10.579 7.608 10.579 10.359V12.0205H8.22852V14.518H10.579V21.3825C11.0445 21.4525 11.516 21.5 12 21.5C12.4375 21.5 12.8645 21.46 13.286 21.403V14.518Z'
                fill='white'
              />
            </svg>
          </a>
          <div class="social">
  <a href="#" class="social-icon">
    <img
      width="20"
      height="20"
      src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/new-facebook.png"
    />
  </a>
  <a href="#" class="social-icon">
    <img
      width="20"
      height="20"
      src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/new-twitter.png"
    />
  </a>
  <a href="#" class="social-icon">
    <img
      width="20"
      height="20"
      src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/new-linkedin.png"
    />
  </a>
  <a href="#" class="social-icon">
    <img
      width="20"
      height="20"
      src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/new-instagram.png"
    />
  </a>
</div>
      </div>
    </div>
  </body>
</html>

""";
            // Returns the literal unchanged; it ends in </html> followed by one newline, left by
            // the blank line before the closing quotes.
            return template;
        }
    }
}
