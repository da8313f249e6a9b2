/*
 * Sort direction options. An unset field defaults to None (0), then come Asc 1 and Desc 2.
 */
namespace e_signature_dotnet.DTO
{
    public enum SortOrder
    {
        None = 0, // Default value
        Asc,
        Desc
    }
}
