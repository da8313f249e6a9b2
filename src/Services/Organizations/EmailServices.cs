/*
 * Builds one-time-passcode emails for workspace deletion, organization deletion and workspace
 * creation, and hands each to an injected mail sender. The constructor checks configuration under
 * EmailSettings and stops construction if a setting is absent, so a bad setup fails when the
 * service is created rather than at first send. Each method renders an HTML template from its
 * arguments, then awaits the mail sender with a fixed subject. Exceptions from the template or the
 * sender reach the caller.
 */
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.src.EmailTemplates;
using e_signature_dotnet.Utils.Mails;
using System.Net.Mail;


namespace e_signature_dotnet.src.Services.Organizations
{
    public class EmailServices : IEmailServices
    {
        private readonly SmtpClient _smtpClient;
        private readonly string _smtpServer;
        private readonly int _smtpPort;
        private readonly string _smtpUsername;
        private readonly string _smtpPassword;
        private readonly IMailSender _mailSender;
        private readonly ILogger<EmailServices> _logger;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// The configuration argument is checked before any key is read, so a null configuration
        /// throws before the settings lookups. Each missing SMTP key throws ArgumentNullException
        /// naming configuration, with a message that identifies the key.
        /// </summary>
        public EmailServices(IMailSender mailSender, ILogger<EmailServices> logger, IConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _smtpServer = configuration["EmailSettings:SmtpServer"] ?? throw new ArgumentNullException(nameof(configuration), "SmtpServer configuration is missing.");
            
            // A value of "587" parses to 587, while a missing key (null) or "abc" fails, and both
            // cases throw the same exception type as a missing key.
            if (!int.TryParse(configuration["EmailSettings:SmtpPort"], out _smtpPort))
            {
                throw new ArgumentNullException(nameof(configuration), "SmtpPort configuration is missing or invalid.");
            }

            _smtpUsername = configuration["EmailSettings:SmtpUsername"] ?? throw new ArgumentNullException(nameof(configuration), "SmtpUsername configuration is missing.");
            _smtpPassword = configuration["EmailSettings:SmtpPassword"] ?? throw new ArgumentNullException(nameof(configuration), "SmtpPassword configuration is missing.");
            _mailSender = mailSender ?? throw new ArgumentNullException(nameof(mailSender));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Arguments are passed to the template in the order organization name, code, entity, logo,
        /// which differs from this method's own parameter order.
        /// </summary>
        public async Task SendOTPForWorkspaceDeletion(string orgName, string email, string otp, string entity, string orgLogo)
        {
            var htmlMessage = WorkspaceDeleteRequestEmailTemplate.GetTemplate(orgName, otp, entity, orgLogo);
            await _mailSender.SendEmail(
                    email: email,
                    subject: "Workspace Deletion Confirmation Code",
                    html: htmlMessage
                );
        }
        /// <summary>
        /// Uses the same subject as the workspace-deletion method, but a different template that
        /// takes no organization name.
        /// </summary>
        public async Task SendOTPEmailAsync(string entity, string email, string otp, string orgLogo)
        {
            var htmlMessage = OrganizationDeleteRequestEmailTemplate.GetTemplate(entity, otp, orgLogo);
            await _mailSender.SendEmail(
                   email: email,
                   subject: "Workspace Deletion Confirmation Code",
                   html: htmlMessage
               );
        }

        public async Task SendOTPCreationEmailAsync(string entity, string email, string otp, string orgLogo)
        {
            // The logo value is logged at Information level before the template is rendered.
            _logger.LogInformation("SendOTPCreationEmailAsync-OrgLogo: {orgLogo}", orgLogo);
       
            var htmlMessage = WorkspaceCreationOtp.GetTemplate(entity, otp, orgLogo);
            await _mailSender.SendEmail(
                    email: email,
                    subject: "Your Workspace Creation One-Time Passcode",
                    html: htmlMessage
                );
        }
    }
}
