/*
 * Stores activities in a list owned by each instance and returns them sorted newest first by their
 * timestamp.
 */
using e_signature_dotnet.Models;
using System.Collections.Generic;
using System.Linq;

namespace e_signature_dotnet.src.Services.RecentActivity
{
    public class RecentActivity : IRecentActivity
    {
        private readonly List<Activity> _activities;

        public RecentActivity()
        {
            _activities = new List<Activity>();
        }

        public void AddActivity(Activity activity)
        {
            _activities.Add(activity);
        }

        public IEnumerable<Activity> GetRecentActivities()
        {
            // The sort is deferred, so each enumeration re-sorts the current list, including
            // activities added after this call; equal timestamps keep insertion order.
            return _activities.OrderByDescending(a => a.Timestamp);
        }
    }
}
