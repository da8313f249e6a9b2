using System.Security.Cryptography;

namespace e_signature_dotnet.src.Utils.CustomTokens
{
    /// <summary>
    /// Makes the dToken that signing links carry.
    /// </summary>
    public class TokenService
    {
        public string GenerateCustomToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }
    }
}
