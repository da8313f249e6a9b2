using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.Utils.SessionReset;
using e_signature_dotnet.Utils;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Middleware;

/// <summary>
/// Runs after authentication. A signed-in request is answered 401 when its bearer token was signed
/// out (unless the action carries SkipTokenBlacklistCheckAttribute) or was issued before the
/// user's last session reset.
/// </summary>
public class TokenBlacklistMiddleware
{
    private readonly RequestDelegate _next;

    public TokenBlacklistMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context, DatabaseContext dbContext)
    {
        var token = GetBearerToken(context.Request);
        var uidClaim = context.User.FindFirst("Uid");
        if (context.User.Identity?.IsAuthenticated != true || string.IsNullOrEmpty(token) || uidClaim == null)
        {
            await _next(context);
            return;
        }

        var skipBlacklist = context.GetEndpoint()?.Metadata.GetMetadata<SkipTokenBlacklistCheckAttribute>() != null;
        if (!skipBlacklist && await dbContext.BlacklistedTokens.AnyAsync(t => t.TokenId == token))
        {
            await RejectAsync(context, "This session has been signed out. Please log in again.");
            return;
        }

        var userId = int.Parse(uidClaim.Value);
        var user = await dbContext.Users.Where(u => u.Id == userId).Select(u => new { u.LastSessionResetDate }).FirstOrDefaultAsync();
        if (user != null && SessionResetTokenValidator.IsSessionResetMismatch(token, user.LastSessionResetDate))
        {
            await RejectAsync(context, "Your session has expired. Please log in again.");
            return;
        }

        await _next(context);
    }

    /// <summary>
    /// The token of the Authorization header ("Bearer ..."), or null.
    /// </summary>
    public static string? GetBearerToken(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header["Bearer ".Length..].Trim() : null;
    }

    private static async Task RejectAsync(HttpContext context, string message)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        await context.Response.WriteAsJsonAsync(new ResponseType { StatusCode = StatusCodes.Status401Unauthorized, Message = message });
    }
}
