using System.Security.Cryptography;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.OtpServices;

/// <summary>
/// Handles generation and validation of OTP codes.
/// </summary>
public class OtpCodeService : IOtpCodeService
{
    private readonly DatabaseContext _context;

    /// <summary>
    /// Initializes a new instance of <see cref="OtpCodeService"/>.
    /// </summary>
    /// <param name="context">The database context to persist OTP codes.</param>
    public OtpCodeService(DatabaseContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Generates and stores a new OTP code for the given target and type.
    /// </summary>
    public async Task<OtpCode> GenerateAsync(int userId, OtpTargetType target, OtpType type, TimeSpan expiresIn)
    {
        // GetInt32 excludes its upper bound, so codes range from 100000 to 999998 and always have
        // six digits with no leading zero.
        var code = RandomNumberGenerator.GetInt32(100000, 999999).ToString(); // 6-digit OTP

        var otp = new OtpCode
        {
            Code = code,
            Target = target,
            Type = type,
            ExpiresAt = DateTime.UtcNow.Add(expiresIn),
            UserId = userId
        };

        _context.OtpCodes.Add(otp);
        await _context.SaveChangesAsync();

        return otp;
    }

    /// <summary>
    /// Verifies an OTP code and marks it as used if valid.
    /// </summary>
    public async Task<bool> VerifyAsync(int userId, OtpTargetType target, OtpType type, string code)
    {
        // Only unused codes for this user, target and type match. If the same code was issued more
        // than once, the newest by CreatedAt is checked.
        var otp = await _context.OtpCodes
            .Where(o => o.Target == target && o.Type == type && o.Code == code && o.IsUsed == false && o.UserId == userId)
            .OrderByDescending(o => o.CreatedAt)
            .FirstOrDefaultAsync();

        // Expiry is checked after the fetch, so an expired match is returned as false and left
        // unused rather than consumed.
        if (otp == null || otp.IsExpired())
            return false;

        // VerifyAsync only matches rows where IsUsed is false, so after this a code verifies only
        // once.
        otp.MarkAsUsed();
        await _context.SaveChangesAsync();

        return true;
    }
}
