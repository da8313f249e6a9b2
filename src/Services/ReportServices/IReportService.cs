/*
 * Declares reporting: a CSV export returned as raw bytes, filtered by string date bounds and
 * document statuses, plus an untyped report query.
 */
using e_signature_dotnet.Configurations.Enums;
using static System.Net.Mime.MediaTypeNames;

namespace e_signature_dotnet.src.Services.ReportServices
{
    public interface IReportService
    {
        Task<byte[]> DownloadCsv(string from, string to, List<DocumentStatus> type);
        Task<object> GetReports(string type, string from, string to);
    }
}
