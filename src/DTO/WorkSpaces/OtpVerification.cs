namespace e_signature_dotnet.src.DTO.WorkSpaces;

public class OtpVerification
{
    public string Otp { get; set; }
}
