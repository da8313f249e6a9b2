namespace e_signature_dotnet.src.Utils.JwtUtils
{
    /// <summary>
    /// Token lifetimes in days.
    /// </summary>
    public enum JwtTokenExpirationTimeEnum
    {
        ONE_DAY = 1
    }
}
