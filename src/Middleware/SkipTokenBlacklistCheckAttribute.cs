/*
 * Marker attribute with no members, applicable at most once per method.
 */
namespace e_signature_dotnet.src.Middleware;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class SkipTokenBlacklistCheckAttribute : Attribute
{
    public SkipTokenBlacklistCheckAttribute()
    {
    }
}
