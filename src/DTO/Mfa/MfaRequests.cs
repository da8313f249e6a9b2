/*
 * Request and response bodies for two-factor settings. Most name the user by a string userId;
 * Update2FaEnabledRequest instead applies one flag to a list of int user ids. Timeout settings
 * travel as plain int type codes, with no range set here.
 */
namespace e_signature_dotnet.src.DTO.Mfa
{
    public class ProfileUserIdRequest
    {
        public string userId { get; set; }
    }

    public class CreateMfaAuthTokenRequest
    {
        public string userId { get; set; }
        public string Token { get; set; }
    }

    public class MfaAuthenticatorTokenResponse
    {
        public string Id { get; set; }
        public bool IsTwoFactorEnabled { get; set; }
        /// <summary>
        /// Nullable, so the response can carry the enabled flag without a key.
        /// </summary>
        public string? AuthenticatorKey { get; set; }
    }

    public class ToggleMfaRequest
    {
        public string userId { get; set; }
        public bool IsMfa { get; set; }
    }

    public class EnableDisableMfaRequest
    {
        public string userId { get; set; }
    }

    public class Update2FaEnabledRequest
    {
        public List<int> UserIdList { get; set; } = new();
        public bool Is2FaEnabled { get; set; }
    }

    public class ConfigureMfaSessionRequest
    {
        public string userId { get; set; }
        public int TimeoutType { get; set; }
    }

    public class ConfigureLogoutSessionRequest
    {
        public string userId { get; set; }
        public int LogoutTimeoutType { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
    }
}
