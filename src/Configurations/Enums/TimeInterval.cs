/*
 * Recurring periods, unlabelled; Daily is 0 and the default.
 */
namespace e_signature_dotnet.src.Configurations.Enums;

public enum TimeInterval
{
    Daily,
    Weekly,
    Monthly,
    Quarterly,
    Yearly
}
