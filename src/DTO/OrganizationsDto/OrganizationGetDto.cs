/*
 * Query model for a paged, sorted organization listing, built on top of FilterDto.
 */
namespace e_signature_dotnet.DTO.OrganizationsDto
{
    public class OrganizationGetDto : FilterDto
    {
        public int PageNo { get; set; }
        public string? workspaceName { get; set; }
        public string? member { get; set; }
        /// <summary>
        /// PageSize defaults to 10 and Order to SortOrder.None when they are not given.
        /// </summary>
        public int PageSize { get; set; } = 10;
        public SortOrder? Order { get; set; } = SortOrder.None;
        public string? email { get; set; }
        public string? SortBy { get; set; }
    }
}
