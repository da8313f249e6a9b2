namespace e_signature_dotnet.DTO.Auth
{
    public class TwoFactorAuthDto
    {
        public string? Email { get; set; }
        // Empty asks for a code; a code is checked against the one sent.
        public string OTPCode { get; set; } = string.Empty;
    }
}
