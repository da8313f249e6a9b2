/*
 * Declares a synchronous store that records Activity items and returns the recent ones.
 */
using e_signature_dotnet.Models;

namespace e_signature_dotnet.src.Services.RecentActivity
{
    public interface IRecentActivity
    {
        void AddActivity(Activity activity);
        IEnumerable<Activity> GetRecentActivities();
    }
}
