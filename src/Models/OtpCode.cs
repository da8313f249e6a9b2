/*
 * One-time code issued to a user, carrying its type, target, expiry and a used flag.
 */
using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class OtpCode
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string? Code { get; set; }
    public OtpType Type { get; set; }
    public OtpTargetType Target { get; set; }
    public DateTime ExpiresAt { get; set; }
    public bool IsUsed { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAt { get; set; }

    /// <summary>
    /// A code only counts as expired once UtcNow passes ExpiresAt, so at the exact instant of
    /// ExpiresAt it is still valid.
    /// </summary>
    public bool IsExpired() => DateTime.UtcNow > ExpiresAt;

    public void MarkAsUsed() => IsUsed = true;
}
