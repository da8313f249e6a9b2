/*
 * Dashboard statistics for a type string, wrapped in ResponseType.
 */
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Services.AdminDashboardServices
{
    public interface IAdminDashboardService
    {
        Task<ResponseType> DashBoardsStats(string type);
    }
}
