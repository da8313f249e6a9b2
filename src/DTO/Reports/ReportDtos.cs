/*
 * Chart data for reports: per-day revision counts broken down by type, and lists of counts set
 * beside workspace names or days.
 */
namespace e_signature_dotnet.src.DTO.Reports
{
    public class RevisionRequestDto
    {
        public string day { get; set; }
        public int TotalCount { get; set; }
        public List<RevisionRequestTypesDto> revisionRequestTypesDtos { get; set; } = new List<RevisionRequestTypesDto>();
    }

    public class RevisionRequestTypesDto
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }

    public class WorkProgressDto
    {
        /// <summary>
        /// None of these lists starts initialized, unlike revisionRequestTypesDtos above, so an
        /// unfilled one is null.
        /// </summary>
        public List<int> SentCount { get; set; }
        public List<int> CompletedCount { get; set; }
        public List<int> DeclinedCount { get; set; }
        public List<int> ExpiredCount { get; set; }
        public List<int> RevisedCount { get; set; }
        public List<string> WorkSpaces { get; set; }
    }

    public class DoumentReportsDto
    {
        public List<int> count { get; set; }
        public List<string> days { get; set; }
    }
}
