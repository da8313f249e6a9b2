/*
 * Reports over date ranges passed as strings: CSV bytes for chosen document statuses, or a dynamic
 * result whose shape the compiler does not check.
 */
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.src.Repositories.ReportRepos;

public interface IReportRepo
{
    Task<byte[]> DownloadCsv(string from, string to, List<DocumentStatus> type);
    Task<dynamic> GetReports(string type, string from, string to);
}
