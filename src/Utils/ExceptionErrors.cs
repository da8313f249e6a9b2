/*
 * Holds shared error message text as compile-time constants.
 */
namespace e_signature_dotnet.Utils;

public static class ExceptionErrors
{
    public const string UserNotFound = "User not found";
}
