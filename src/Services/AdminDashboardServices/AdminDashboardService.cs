/*
 * Builds the admin dashboard payload by running four steps against the shared DatabaseContext and
 * collecting their results into one ViewAdminDashboardStats object. DashBoardsStats calls
 * GetCounts first, because that call creates the stats object, then passes it through
 * GetSubscriberStats, GetCountryStats and GetRevenueStats, each of which sets one list on it and
 * returns the same instance. The type string picks a time window in every step, but each step
 * handles null and unrecognised values in its own way, so the parts of one response can cover
 * different periods. The finished object is wrapped in a ResponseType with status 200, and an
 * exception from any step propagates instead.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.AdminDashboardDtos;
using e_signature_dotnet.Utils;
using Hangfire.Common;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace e_signature_dotnet.src.Services.AdminDashboardServices
{
    /// <summary>
    /// Every query goes through the single context given to the constructor, so all steps of one
    /// request share that context instance.
    /// </summary>
    public class AdminDashboardService : IAdminDashboardService
    {
        /// <summary>
        /// Read by every method and never replaced after construction.
        /// </summary>
        private readonly DatabaseContext _context;

        /// <summary>
        /// The context is stored as given with no null check, so a null context only fails at the
        /// first query.
        /// </summary>
        public AdminDashboardService(DatabaseContext context)
        {
            _context = context;
        }
       /// <summary>
       /// Accepts daily, weekly, monthly, quarterly, yearly or null, matched case-sensitively. It
       /// is marked async but awaits nothing, so all queries run synchronously before the returned
       /// task completes. For an unrecognised value such as Weekly, the counts cover today only and
       /// the three lists come back null.
       /// </summary>
       public async Task<ResponseType> DashBoardsStats(string type)
        {
            // GetCounts must run first because it is the only step that creates the stats object.
            // The later steps write straight into whatever object they receive, so a null here
            // would fail at their first assignment.
            var viewDashboardStats = GetCounts(type);
            // Each following step returns the instance it was given, so reassigning the variable
            // only keeps the chain readable. The order of these three steps does not change the
            // result, since each one sets a different list.
            viewDashboardStats = GetSubscriberStats(viewDashboardStats, type);
            viewDashboardStats = GetCountryStats(viewDashboardStats, type);
            viewDashboardStats = GetRevenueStats(viewDashboardStats, type);
            // The status and message are the same whether or not anything matched, so empty lists
            // and zero counts still report Data found.
            return new ResponseType
            {
                StatusCode = 200,
                Message = "Data found.",
                Data = viewDashboardStats
            };
        }
        private decimal CalculateExpectedRevenue(int year, int month)
        {

            return new Random().Next(1000, 5000);
        }
        /// <summary>
        /// Totals paid payments within the chosen window and pairs each total with a value from
        /// CalculateExpectedRevenue. The windows are rolling day counts ending now: 1, 7, 30, 90
        /// and 365 days. With type null no date filter applies, so every paid payment ever recorded
        /// is included. Any other string yields a null list rather than an empty one.
        /// </summary>
        private ViewAdminDashboardStats GetRevenueStats(ViewAdminDashboardStats viewDashboardStats, string type = null)
        {
            // The base query starts from the whole Payments set, and each switch arm adds the Paid
            // filter itself, so a new arm must repeat that filter.
            IQueryable<Payment> query = _context.Payments;
            // AsEnumerable pulls the matching payments into memory, so grouping, summing and month
            // naming all run in .NET rather than in the database. Rows are grouped by the calendar
            // month of CreatedAt, not by the window. A 30-day window ending on 10 March gives two
            // rows, one for February and one for March. The groups are sorted by year and month
            // number before Month is given the month name in the current culture. If no payment
            // matches, the list is empty rather than null.
            List<ViewAdminRevenueStats> revenueStats = type switch
            {
                null => query
                                    .Where(p => p.Status == PaymentStatus.Paid)
                                    .AsEnumerable()
                                    .GroupBy(p => new { p.CreatedAt.Year, p.CreatedAt.Month })
                                    .OrderBy(g => g.Key.Year)
                                    .ThenBy(g => g.Key.Month)
                                    .Select(g => new ViewAdminRevenueStats
                                    {
                                        Year = g.Key.Year,
                                        Month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(g.Key.Month),
                                        ActualRevenue = g.Sum(p => p.Amount),
                                        ExpectedRevenue = CalculateExpectedRevenue(g.Key.Year, g.Key.Month)
                                    })
                                    .ToList(),

              "daily" => query
                                    .Where(p => p.Status == PaymentStatus.Paid && p.CreatedAt >= DateTime.UtcNow.AddDays(-1) && p.CreatedAt <= DateTime.UtcNow)
                                    .AsEnumerable()
                                    .GroupBy(p => new { p.CreatedAt.Year, p.CreatedAt.Month })
                                    .OrderBy(g => g.Key.Year)
                                    .ThenBy(g => g.Key.Month)
                                    .Select(g => new ViewAdminRevenueStats
                                    {
                                        Year = g.Key.Year,
                                        Month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(g.Key.Month),
                                        ActualRevenue = g.Sum(p => p.Amount),
                                        ExpectedRevenue = CalculateExpectedRevenue(g.Key.Year, g.Key.Month)
                                    })
                                    .ToList(),

                "weekly" => query
                                    .Where(p => p.Status == PaymentStatus.Paid && p.CreatedAt >= DateTime.UtcNow.AddDays(-7) && p.CreatedAt <= DateTime.UtcNow)
                                    .AsEnumerable()
                                    .GroupBy(p => new { p.CreatedAt.Year, p.CreatedAt.Month })
                                    .OrderBy(g => g.Key.Year)
                                    .ThenBy(g => g.Key.Month)
                                    .Select(g => new ViewAdminRevenueStats
                                    {
                                        Year = g.Key.Year,
                                        Month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(g.Key.Month),
                                        ActualRevenue = g.Sum(p => p.Amount),
                                        ExpectedRevenue = CalculateExpectedRevenue(g.Key.Year, g.Key.Month)
                                    })
                                    .ToList(),

                "monthly" => query
                                    .Where(p => p.Status == PaymentStatus.Paid && p.CreatedAt >= DateTime.UtcNow.AddDays(-30) && p.CreatedAt <= DateTime.UtcNow)
                                    .AsEnumerable()
                                    .GroupBy(p => new { p.CreatedAt.Year, p.CreatedAt.Month })
                                    .OrderBy(g => g.Key.Year)
                                    .ThenBy(g => g.Key.Month)
                                    .Select(g => new ViewAdminRevenueStats
                                    {
                                        Year = g.Key.Year,
                                        Month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(g.Key.Month),
                                        ActualRevenue = g.Sum(p => p.Amount),
                                        ExpectedRevenue = CalculateExpectedRevenue(g.Key.Year, g.Key.Month)
                                    })
                                    .ToList(),

                "quarterly" => query
                                    .Where(p => p.Status == PaymentStatus.Paid && p.CreatedAt >= DateTime.UtcNow.AddDays(-90) && p.CreatedAt <= DateTime.UtcNow)
                                    .AsEnumerable()
                                    .GroupBy(p => new { p.CreatedAt.Year, p.CreatedAt.Month })
                                    .OrderBy(g => g.Key.Year)
                                    .ThenBy(g => g.Key.Month)
                                    .Select(g => new ViewAdminRevenueStats
                                    {
                                        Year = g.Key.Year,
                                        Month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(g.Key.Month),
                                        ActualRevenue = g.Sum(p => p.Amount),
                                        ExpectedRevenue = CalculateExpectedRevenue(g.Key.Year, g.Key.Month)
                                    })
                                    .ToList(),

                "yearly" => query
                                    .Where(p => p.Status == PaymentStatus.Paid && p.CreatedAt >= DateTime.UtcNow.AddDays(-365) && p.CreatedAt <= DateTime.UtcNow)
                                    .AsEnumerable()
                                    .GroupBy(p => new { p.CreatedAt.Year, p.CreatedAt.Month })
                                    .OrderBy(g => g.Key.Year)
                                    .ThenBy(g => g.Key.Month)
                                    .Select(g => new ViewAdminRevenueStats
                                    {
                                        Year = g.Key.Year,
                                        Month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(g.Key.Month),
                                        ActualRevenue = g.Sum(p => p.Amount),
                                        ExpectedRevenue = CalculateExpectedRevenue(g.Key.Year, g.Key.Month)
                                    })
                                    .ToList(),

                _ => null
            };
            // Overwrites any earlier revenueStats on the object, and a null list from an
            // unrecognised type reaches the response unchanged.
            viewDashboardStats.revenueStats = revenueStats;
            return viewDashboardStats;
        }
        /// <summary>
        /// Counts users with the User role per CountryCode who registered within the window. Unlike
        /// the revenue step, null here means the last day, the same as daily. A dashboard requested
        /// with null type therefore shows all-time revenue next to one day of country signups.
        /// </summary>
        private ViewAdminDashboardStats GetCountryStats(ViewAdminDashboardStats viewDashboardStats, string type = null, DateTime? from = null, DateTime? to = null)
        {
            // UserRole is checked for null first, so users without a role are left out instead of
            // being compared. Only the exact role name User passes, and every other role name is
            // excluded.
            var users = _context.Users
                                .Where(x => x.UserRole != null && x.UserRole.Name == "User");
            // Grouping and counting run in the database because no AsEnumerable comes before them.
            // Users whose CountryCode is null form their own group with a null Country. The groups
            // come back in no set order because there is no OrderBy. Example: three matching users
            // with codes A, A and null give two rows, with counts 2 and 1.
            var countryStats = type switch
            {
                null => users
                            .Where(x => x.CreatedAt >= DateTime.UtcNow.AddDays(-1) && x.CreatedAt <= DateTime.UtcNow)
                            .GroupBy(user => user.CountryCode)
                            .Select(group => new ViewAdminCountryStats
                            {
                                Country = group.Key,
                                UserCount = group.Count()
                            })
                            .ToList(),

                "daily" => users
                            .Where(x => x.CreatedAt >= DateTime.UtcNow.AddDays(-1) && x.CreatedAt <= DateTime.UtcNow)
                            .GroupBy(user => user.CountryCode)
                            .Select(group => new ViewAdminCountryStats
                            {
                                Country = group.Key,
                                UserCount = group.Count()
                            })
                            .ToList(),

                "weekly" => users
                            .Where(x => x.CreatedAt >= DateTime.UtcNow.AddDays(-7) && x.CreatedAt <= DateTime.UtcNow)
                            .GroupBy(user => user.CountryCode)
                            .Select(group => new ViewAdminCountryStats
                            {
                                Country = group.Key,
                                UserCount = group.Count()
                            })
                            .ToList(),

                "monthly" => users
                                .Where(x => x.CreatedAt >= DateTime.UtcNow.AddDays(-30) && x.CreatedAt <= DateTime.UtcNow)
                                .GroupBy(user => user.CountryCode)
                                .Select(group => new ViewAdminCountryStats
                                {
                                    Country = group.Key,
                                    UserCount = group.Count()
                                })
                                .ToList(),

                "quarterly" => users
                                .Where(x => x.CreatedAt >= DateTime.UtcNow.AddDays(-90) && x.CreatedAt <= DateTime.UtcNow)
                                .GroupBy(user => user.CountryCode)
                                .Select(group => new ViewAdminCountryStats
                                {
                                    Country = group.Key,
                                    UserCount = group.Count()
                                })
                                .ToList(),

                "yearly" => users
                            .Where(x => x.CreatedAt >= DateTime.UtcNow.AddDays(-365) && x.CreatedAt <= DateTime.UtcNow)
                            .GroupBy(user => user.CountryCode)
                            .Select(group => new ViewAdminCountryStats
                            {
                                Country = group.Key,
                                UserCount = group.Count()
                            })
                            .ToList(),

                _ => null
            };

            // Unrecognised type values leave countryStats null, while an empty list means no user
            // registered in the window.
            viewDashboardStats.countryStats = countryStats;
            return viewDashboardStats;
        }
        /// <summary>
        /// Lists up to ten of the newest active users with the User role, each with counts of the
        /// organizations, workspaces, documents and templates under them. With type null no
        /// creation window is applied. The other values add the same rolling day windows used for
        /// revenue.
        /// </summary>
        private ViewAdminDashboardStats GetSubscriberStats(ViewAdminDashboardStats viewDashboardStats, string type = null)
        {
            // IgnoreQueryFilters turns off the model's global query filters for this query, so
            // rows that such filters would normally hide can appear. OrderByDescending on
            // CreatedAt followed by Take(10) keeps at most ten rows, newest first.
            var users = _context.Users
			.IgnoreQueryFilters()
			.Include(u => u.Organizations.Where(o => !o.IsDeleted))
			.ThenInclude(o => o.Workspaces)
			.ThenInclude(w => w.Documents)
			.IgnoreQueryFilters()
			.Include(u => u.UserRole)
			.IgnoreQueryFilters()
			.Where(x => x.UserRole.Name == "User" && x.Status == Configurations.Enums.UserStatus.Active)
			.OrderByDescending(x => x.CreatedAt)
			.Take(10);
			// Each arm projects straight into ViewAdminSubscriberStats, so the counts are computed
			// in the query from the navigation properties. OrganizationsCount skips organizations
			// flagged IsDeleted. DocumentsCount and TemplatesCount split the same documents by
			// DocumentType. Example: one organization with two workspaces holding three documents
			// and one template gives WorkspacesCount 2, DocumentsCount 3 and TemplatesCount 1.
			var subscriberStats = type switch
            {
                null => users
                                .Select(user => new ViewAdminSubscriberStats
                                {
                                    FirstName = user.FirstName,
                                    LastName = user.LastName,
                                    OrganizationsCount = user.Organizations.Count(o => o.IsDeleted == false),
                                    WorkspacesCount = user.Organizations.SelectMany(org => org.Workspaces).Count(),
                                    DocumentsCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Document)).Count(),
                                    TemplatesCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Template)).Count()
                                })
                                .ToList(),

                "daily" => users
                                .Where(x => x.CreatedAt >= DateTime.UtcNow.AddDays(-1) && x.CreatedAt <= DateTime.UtcNow)
                                .Select(user => new ViewAdminSubscriberStats
                                {
                                    FirstName = user.FirstName,
                                    LastName = user.LastName,
                                    OrganizationsCount = user.Organizations.Count(o => o.IsDeleted == false),
                                    WorkspacesCount = user.Organizations.SelectMany(org => org.Workspaces).Count(),
                                    DocumentsCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Document)).Count(),
                                    TemplatesCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Template)).Count()
                                })
                                .ToList(),


                "weekly" => users
                            .Where(x => x.CreatedAt >= DateTime.UtcNow.AddDays(-7) && x.CreatedAt <= DateTime.UtcNow)
                            .Select(user => new ViewAdminSubscriberStats
                            {
                                FirstName = user.FirstName,
                                LastName = user.LastName,
                                OrganizationsCount = user.Organizations.Count(o => o.IsDeleted == false),
                                WorkspacesCount = user.Organizations.SelectMany(org => org.Workspaces).Count(),
                                DocumentsCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Document)).Count(),
                                TemplatesCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Template)).Count()
                            })
                            .ToList(),

                "monthly" => users
                        .Where(x => x.CreatedAt >= DateTime.UtcNow.AddDays(-30) && x.CreatedAt <= DateTime.UtcNow)
                        .Select(user => new ViewAdminSubscriberStats
                        {
                            FirstName = user.FirstName,
                            LastName = user.LastName,
                            OrganizationsCount = user.Organizations.Count(o => o.IsDeleted == false),
                            WorkspacesCount = user.Organizations.SelectMany(org => org.Workspaces).Count(),
                            DocumentsCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Document)).Count(),
                            TemplatesCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Template)).Count()
                        })
                        .ToList(),

                "quarterly" => users
                            .Where(x => x.CreatedAt >= DateTime.UtcNow.AddDays(-90) && x.CreatedAt <= DateTime.UtcNow)
                            .Select(user => new ViewAdminSubscriberStats
                            {
                                FirstName = user.FirstName,
                                LastName = user.LastName,
                                OrganizationsCount = user.Organizations.Count(o => o.IsDeleted == false),
                                WorkspacesCount = user.Organizations.SelectMany(org => org.Workspaces).Count(),
                                DocumentsCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Document)).Count(),
                                TemplatesCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Template)).Count()
                            })
                            .ToList(),

                "yearly" => users
                                .Where(x => x.CreatedAt >= DateTime.UtcNow.AddDays(-365) && x.CreatedAt <= DateTime.UtcNow)
                                .Select(user => new ViewAdminSubscriberStats
                                {
                                    FirstName = user.FirstName,
                                    LastName = user.LastName,
                                    OrganizationsCount = user.Organizations.Count(o => o.IsDeleted == false),
                                    WorkspacesCount = user.Organizations.SelectMany(org => org.Workspaces).Count(),
                                    DocumentsCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Document)).Count(),
                                    TemplatesCount = user.Organizations.SelectMany(o => o.Workspaces).SelectMany(w => w.Documents.Where(d => d.Type == DocumentType.Template)).Count()
                                })
                                .ToList(),

                _ => null
            };

            // Unrecognised type values leave subscriberStats null, while an empty list means no
            // user matched.
            viewDashboardStats.subscriberStats = subscriberStats;
            return viewDashboardStats;
        }
        /// <summary>
        /// Creates the stats object and fills four counts of users registered since the window
        /// start: active, blocked, expired subscriptions and renewed subscriptions. Unlike the
        /// other steps it filters on no role, so every user row the context returns is counted.
        /// Daily starts at midnight UTC today. The other windows start 7 days, 30 days, three
        /// calendar months or one calendar year before now, and none has an upper bound on
        /// CreatedAt.
        /// </summary>
        private ViewAdminDashboardStats GetCounts(string type)
        {
            try
            {
                // This is the only place the dashboard object is created, and every case fills it
                // and returns it.
                var viewDashboardStats = new ViewAdminDashboardStats();
                // Declared as IQueryable so that each Where below is composed into the database
                // query instead of filtering in memory.
                IQueryable<User> users = _context.Users;
                // Matching is on the exact string, so null and any unrecognised value reach the
                // default arm.
                switch (type)
                {
                    case "daily":
                        // Date drops the time of day, so the window starts at midnight UTC and
                        // grows during the day. At 09:00 UTC it covers nine hours, not the 24
                        // hours used by the daily arms of the country and revenue steps.
                        var today = DateTime.UtcNow.Date;
                        users = users.Where(x => x.CreatedAt >= today);
                        // Each of the four counts is a separate COUNT query over the same filtered
                        // set. Status and SubscriptionStatus are independent, so one user can be
                        // counted as both active and renewed, and the four numbers need not add up
                        // to the number of users.
                        viewDashboardStats.ActiveUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Active).Count();
                        viewDashboardStats.BlockedUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Blocked).Count();
                        viewDashboardStats.ExpiredUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Expired).Count();
                        viewDashboardStats.RenewedUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Renewed).Count();
                        return viewDashboardStats;

                    case "weekly":
                        // Goes back seven days from the current UTC time and keeps the time of
                        // day, so this is a rolling window, not a calendar week.
                        var last7Days = DateTime.UtcNow.AddDays(-7);
                        users = users.Where(x => x.CreatedAt >= last7Days);
                        viewDashboardStats.ActiveUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Active).Count();
                        viewDashboardStats.BlockedUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Blocked).Count();
                        viewDashboardStats.ExpiredUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Expired).Count();
                        viewDashboardStats.RenewedUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Renewed).Count();
                        return viewDashboardStats;

                    case "monthly":
                        // Thirty days rather than a calendar month, matching the monthly windows
                        // in the other steps.
                        var last30Days = DateTime.UtcNow.AddDays(-30);
                        users = users.Where(x => x.CreatedAt >= last30Days);
                        viewDashboardStats.ActiveUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Active).Count();
                        viewDashboardStats.BlockedUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Blocked).Count();
                        viewDashboardStats.ExpiredUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Expired).Count();
                        viewDashboardStats.RenewedUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Renewed).Count();
                        return viewDashboardStats;

                    case "quarterly":
                        // Goes back three calendar months via AddMonths, which differs from the
                        // 90-day quarterly window of the other steps. Starting from the 31st it
                        // clamps to the last valid day of the earlier month, so the span varies
                        // from about 89 to 92 days.
                        var quarterly = DateTime.UtcNow.AddMonths(-3);
                        users = users.Where(x => x.CreatedAt >= quarterly);
                        viewDashboardStats.ActiveUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Active).Count();
                        viewDashboardStats.BlockedUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Blocked).Count();
                        viewDashboardStats.ExpiredUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Expired).Count();
                        viewDashboardStats.RenewedUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Renewed).Count();
                        return viewDashboardStats;

                    case "yearly":
                        // Goes back one calendar year via AddYears, so the span is 365 or 366 days
                        // depending on leap years, while the other steps use a fixed 365 days.
                        var last1Year = DateTime.UtcNow.AddYears(-1);
                        users = users.Where(x => x.CreatedAt >= last1Year);
                        viewDashboardStats.ActiveUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Active).Count();
                        viewDashboardStats.BlockedUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Blocked).Count();
                        viewDashboardStats.ExpiredUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Expired).Count();
                        viewDashboardStats.RenewedUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Renewed).Count();
                        return viewDashboardStats;

                    // Null and unrecognised strings both land here and get the same since-midnight
                    // window as daily, so the counts are filled even when the three lists come
                    // back null.
                    default:
                        var dtoday = DateTime.UtcNow.Date;
                        users = users.Where(x => x.CreatedAt >= dtoday);
                        viewDashboardStats.ActiveUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Active).Count();
                        viewDashboardStats.BlockedUsers = users.Where(x => x.Status == Configurations.Enums.UserStatus.Blocked).Count();
                        viewDashboardStats.ExpiredUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Expired).Count();
                        viewDashboardStats.RenewedUsers = users.Where(x => x.SubscriptionStatus == SubscriptionStatus.Renewed).Count();
                        return viewDashboardStats;

                }
            }
            catch (Exception)
            {
                throw;
            }
        }

      
    }
}
