/*
 * Provides an authorized GET endpoint under api/test that sends a fixed HTML test email through
 * the injected mail sender. It then answers 200 with a success message wrapped in BaseResponse.
 */
using e_signature_dotnet.Services;
using e_signature_dotnet.Utils.Mails;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.Controllers.Test
{
    [ApiController, Route("api/test")]
    public class TestController : ControllerBase
    {
        private readonly IMailSender _mailSender;

        public TestController(IMailSender mailSender)
        {
            _mailSender = mailSender;
        }

        /// <summary>
        /// The email parameter has a default value, so a call that leaves it out still sends the
        /// test mail to that default address.
        /// </summary>
        [HttpGet, Authorize]
        public IActionResult TestGet(string email = "testingone@yopmail.com")
        {

            string Message = "<html>" +
                                    "<h4>Hellow this is testing email</h4>" +
                                    "</html>";

            _mailSender.SendEmail(email, "Welcome to EzSignDocu - Testing", Message);

            return Ok(new BaseResponse<string>("Test case succeed!"));
        }
    }
}
