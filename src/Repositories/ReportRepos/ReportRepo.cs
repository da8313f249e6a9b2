/*
 * Builds dashboard report data and a zipped CSV export for the signed-in user. GetReports reads
 * the user id from the token and finds the selected workspace. It then awaits four builders in
 * turn: per-status document counts, revision and decline request counts for that workspace, and
 * per-workspace status totals for the user's active organization. Each builder picks its time
 * window and buckets from the type string (weekly, monthly, quarterly, yearly or custom), and any
 * other value is treated as weekly. DownloadCsv counts documents per day for each requested status
 * across the selected workspace's organization, renders one CSV per status with WriteCsv and packs
 * the files into one zip through MergeFiles.
 */
using System.IO.Compression;
using CsvHelper;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Reports;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace e_signature_dotnet.src.Repositories.ReportRepos
{
    /// <summary>
    /// Keeps no state of its own beyond the three injected services, so the result of each call
    /// depends only on its arguments, the token and the database.
    /// </summary>
    public class ReportRepo : IReportRepo
    {
        /// <summary>
        /// Every query in the class runs on this one context, and EF Core does not allow
        /// overlapping operations on a single context, which is why each database call is awaited
        /// before the next one starts.
        /// </summary>
        private readonly DatabaseContext _context;
        /// <summary>
        /// Supplies the current user's id from the request token; GetReports and DownloadCsv use it
        /// to find the workspace the user has selected.
        /// </summary>
        private readonly IJwtToken _jwtToken;
        /// <summary>
        /// Gives the time zone and date format for CSV row labels, and converts each bucket date
        /// before it is formatted.
        /// </summary>
        private readonly ITimezoneHelper _timezoneHelper;
        /// <summary>
        /// Dependencies arrive through the constructor, and none is checked for null here.
        /// </summary>
        public ReportRepo(DatabaseContext context,IJwtToken jwtToken,ITimezoneHelper timezoneHelper)
        {
            _context = context;
            _jwtToken= jwtToken;
            _timezoneHelper = timezoneHelper;
        }

        /// <summary>
        /// The type argument chooses the bucketing for all four parts; from and to are read only
        /// when type is "custom", and every builder parses them in that case.
        /// </summary>
        public async Task<object> GetReports(string type, string? from, string? to)
        {
            // The id comes from the token claims rather than from a parameter, so the report
            // describes the caller's own selected workspace and organization.
            int userId = _jwtToken.ExtractUserId();
            User user = await _context.Users.FindAsync(userId);
            // IsSelected marks the workspace the user currently has open; FirstOrDefaultAsync
            // takes one such row if several are flagged and returns null if none is.
            UserWorkspace activeWorkspace = await _context.UserWorkspaces.Where(uw => uw.IsSelected == true && uw.UserId == userId).FirstOrDefaultAsync();

            // With no selected workspace the method returns a message object instead of the
            // four-part report, so callers must handle two response shapes.
            if (activeWorkspace == null)
                return new { message = "Active workspace not found" };

            // The builders run one after another because they share the context; starting them
            // together and awaiting them afterwards would overlap operations on it.
            var reportings = await Documents(type,from,to, activeWorkspace.WorkspaceId);
            // Progress is scoped to the user's active organization, not to the workspace; a
            // missing organization id becomes 0, which matches no organization row unless one has
            // that id, and then every list in the result is empty.
            var workProgress = await WorkProgress(type,from,to,user.ActiveOrganizationId ?? 0);
            var revisionsRequests = await RevisionRequests(type,from,to, activeWorkspace.WorkspaceId);
            var declinedRequests = await DeclinedRequests(type,from,to, activeWorkspace.WorkspaceId);
            // These property names form the shape the caller receives, so renaming any of them
            // changes the response contract.
            return new
            {
                Reportings = reportings,
                WorkProgress = workProgress,
                RevisionsRequests= revisionsRequests,
                DeclinedRequests = declinedRequests
            };
        }

        /// <summary>
        /// Counts the workspace's declined documents per bucket and splits each bucket by
        /// request-type name. It matches RevisionRequests step for step, apart from
        /// RequestMode.Decline and the DeclinedDateTime column, so keep the two in step when the
        /// bucketing rules change.
        /// </summary>
        public async Task<object> DeclinedRequests(string type, string? from, string? to, int workspaceId)
        {
            // RequestType is included because the breakdown below reads its Name after ToList has
            // materialized the rows; the null check drops documents with no request type before
            // Type is compared.
            var documents = _context.Documents
                .Include(d => d.RequestType)
                .Where(d => d.RequestType != null && d.WorkspaceId == workspaceId && d.RequestType.Type == RequestMode.Decline);

            // Each entry holds a label, a total and a per-type breakdown; entries are appended in
            // bucket order and the list is returned as is.
            List<RevisionRequestDto> responses = new List<RevisionRequestDto>();
            // The match is exact and case-sensitive, so "Weekly" or a null type falls to default,
            // which repeats the weekly case.
            switch (type)
            {
                case "weekly":
                    // The window starts at midnight UTC seven days back and ends one tick before
                    // tomorrow's midnight, so the whole of today is inside it.
                    var lastWeekStart = DateTime.UtcNow.Date.AddDays(-7);
                    var lastWeekEnd = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);
                     // Narrowing the IQueryable only adds to the SQL; nothing runs until ToList
                     // inside the loop.
                     documents = documents.Where(r => r.DeclinedDateTime >= lastWeekStart && r.DeclinedDateTime <= lastWeekEnd);
                    // Because i runs from 1 to 7, the buckets are the six days before today plus
                    // today, oldest first; with the start at day D-7, the first bucket is D-6 and
                    // the last is D.
                    for (int i = 1; i <= 7; i++)
                    {
                        RevisionRequestDto responseDto = new RevisionRequestDto();
                        var currentDate = lastWeekStart.AddDays(i);
                        // Each iteration sends its own query and materializes that day's
                        // documents, so the weekly report costs seven round trips.
                        var revisions = documents
                            .Where(x => x.DeclinedDateTime.Value.Date == currentDate.Date)
                            .ToList();
                        // ddd gives the abbreviated weekday name in the current culture, the only
                        // label a weekly bucket carries.
                        responseDto.day = currentDate.ToString("ddd");
                        // TotalCount is the number of rows, so it always equals the sum of the
                        // breakdown counts built next.
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        // GroupBy runs in memory over the list, reading Name from the included
                        // RequestType; two documents of one type on the same day give a single
                        // entry with Count 2.
                        foreach(var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult);

                        responses.Add(responseDto);

                    }
                    break;
                case "monthly":
                    // The start is the same calendar day one month back, at midnight; AddMonths
                    // clamps to the last valid day, so the 31st going back into a 30-day month
                    // lands on the 30th.
                    var firstDayOfLastMonth = DateTime.UtcNow.AddMonths(-1).Date;
                    var lastDayOfLastMonth = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                    TimeSpan differenceMonht = lastDayOfLastMonth - firstDayOfLastMonth;
                    // Days truncates, and the end sits one tick before the midnight after today,
                    // so a 28-day span gives Days 28 and numberOfDaysMonth 29.
                    int numberOfDaysMonth = differenceMonht.Days + 1;
                    documents = documents.Where(r => r.DeclinedDateTime >= firstDayOfLastMonth && r.DeclinedDateTime <= lastDayOfLastMonth);
                    // Starting at 1 skips the start day itself; with numberOfDaysMonth at 29 the
                    // loop builds 28 buckets, the last one being today.
                    for (int i = 1; i < numberOfDaysMonth; i++)
                    {
                        RevisionRequestDto responseDto = new RevisionRequestDto();
                        var currentDate = firstDayOfLastMonth.AddDays(i);
                        var revisions = documents
                            .Where(x => x.DeclinedDateTime.Value.Date == currentDate.Date)
                            .ToList();
                        // Only the two-digit day of month is kept, for example 05, so the month
                        // does not appear in the label; within a span of at most 31 days the
                        // labels still differ.
                        responseDto.day = currentDate.ToString("dd");
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        foreach (var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult);
                        responses.Add(responseDto);
                    }
                    break;

                case "custom":
                    // DateTime.Parse uses the current culture and throws on null or unparsable
                    // text, so a custom request needs both from and to.
                    DateTime fromDate = DateTime.Parse(from);
                    DateTime toDate = DateTime.Parse(to);
                   // Both bounds are inclusive and compared exactly as parsed, so a to value
                   // without a time of day stands for midnight at the start of that day.
                   documents = documents.Where(r => r.DeclinedDateTime >= fromDate && r.DeclinedDateTime <= toDate);


                    TimeSpan difference = toDate - fromDate;
                    // With from at midnight and to at midnight three days later, Days is 3 and
                    // four buckets are built; if to comes before from, Days is negative and no
                    // bucket is built.
                    int numberOfDays = difference.Days + 1;

                    // Unlike the weekly and monthly loops, i starts at 0 here, so the from day
                    // gets its own bucket.
                    for (int i = 0; i < numberOfDays; i++)
                    {
                        RevisionRequestDto responseDto = new RevisionRequestDto();
                        var currentDate = fromDate.AddDays(i);
                        var revisions = documents
                            .Where(x => x.DeclinedDateTime.Value.Date == currentDate.Date)
                            .ToList();
                        responseDto.day = currentDate.ToString("dd");
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        foreach (var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult);
                        responses.Add(responseDto);
                    }
                    break;

                case "quarterly":
                    // The window starts on the same day three months back, which falls before the
                    // first of the month two back, so all three calendar-month buckets lie inside
                    // it.
                    var threeMonthsAgo = DateTime.UtcNow.Date.AddMonths(-3).Date;
                    var endOfToday = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                    documents = documents.Where(r => r.DeclinedDateTime >= threeMonthsAgo && r.DeclinedDateTime <= endOfToday);
                    // The buckets are the current month and the two before it, newest first, so
                    // the order is the reverse of the day-based cases.
                    for (int i = 0; i < 3; i++)
                    {
                        // Built from UtcNow's year and month, so buckets follow the UTC calendar;
                        // AddMonths steps back across a year boundary on its own.
                        var startOfMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-i);
                        // One tick before the next month begins; the comparison below takes .Date
                        // on both sides, so this acts as the month's last day.
                        var endOfMonth = startOfMonth.AddMonths(1).AddTicks(-1);
                        var revisions = documents
                            .Where(x => x.DeclinedDateTime.Value.Date >= startOfMonth.Date && x.DeclinedDateTime.Value.Date <= endOfMonth.Date)
                            .ToList();
                        RevisionRequestDto responseDto = new RevisionRequestDto();

                        // MMM yields the abbreviated month name in the current culture.
                        responseDto.day = startOfMonth.ToString("MMM");
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        foreach (var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult); 
                        responses.Add(responseDto);
                    }
                    break;

                case "yearly":
                    // One year back from today's date; on a leap day AddYears lands on the 28th of
                    // the same month.
                    var lastYearStart = DateTime.UtcNow.Date.AddYears(-1).Date;
                    var lastDayOfLastYear = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                    documents = documents.Where(r => r.DeclinedDateTime >= lastYearStart && r.DeclinedDateTime <= lastDayOfLastYear);


                    // Twelve buckets, current month first; the oldest is the month eleven back,
                    // whose first day comes after lastYearStart, so that month is covered in full.
                    for (int i = 0; i < 12; i++)
                    {
                        var startOfMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-i);
                        // AddDays(-1) gives the month's last day at midnight rather than its last
                        // tick; with .Date comparisons both forms select the same documents.
                        var endOfMonth = startOfMonth.AddMonths(1).AddDays(-1);
                        RevisionRequestDto responseDto = new RevisionRequestDto();
                        var revisions = documents
                            .Where(x => x.DeclinedDateTime.Value.Date >= startOfMonth.Date && x.DeclinedDateTime.Value.Date <= endOfMonth.Date)
                            .ToList();
                        // Labels come from startOfMonth, so twelve buckets span twelve distinct
                        // month names.
                        responseDto.day = startOfMonth.ToString("MMM");
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        foreach (var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult);
                        responses.Add(responseDto);
                    }
                    break;
                // Handles null, empty and unrecognized type values with the same seven-day
                // bucketing as weekly.
                default:
                    var dlastWeekStart = DateTime.UtcNow.Date.AddDays(-7);
                    var dlastWeekEnd = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);
                     documents = documents.Where(r => r.DeclinedDateTime >= dlastWeekStart && r.DeclinedDateTime <= dlastWeekEnd);
                    for (int i = 1; i <= 7; i++)
                    {
                        RevisionRequestDto responseDto = new RevisionRequestDto();
                        var currentDate = dlastWeekStart.AddDays(i);
                        var revisions = documents
                            .Where(x => x.DeclinedDateTime.Value.Date == currentDate.Date)
                            .ToList();
                        responseDto.day = currentDate.ToString("ddd");
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        foreach (var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult);
                        responses.Add(responseDto);
                    }
                    break;
            }
            // Any entry whose breakdown stayed empty gets one zero-count item, so every returned
            // entry has at least one element in its list; the outer check only skips the loop when
            // no bucket was built, as with a reversed custom range.
            if (responses.Count > 0)
            {
                foreach (var msg in responses)
                {
                    if(msg.revisionRequestTypesDtos.Count==0)
                    {
                        msg.revisionRequestTypesDtos.Add(new RevisionRequestTypesDto { Name="Test",Count=0});
                    }
                }
            }
            // Returned as object; the caller receives the list itself, in bucket order.
            return responses;
        }

        /// <summary>
        /// Counts the workspace's revision-request documents per bucket, split by request-type
        /// name, using RevisionDateTime for all date tests; its cases match DeclinedRequests case
        /// for case.
        /// </summary>
        public async Task<object> RevisionRequests(string type, string? from, string? to, int workspaceId)
        {
            // Restricts to this workspace and to request types whose mode is Revision; RequestType
            // is included for the in-memory grouping by Name.
            var documents = _context.Documents
                .Include(d => d.RequestType)
                .Where(d => d.RequestType != null && d.WorkspaceId == workspaceId && d.RequestType.Type == RequestMode.Revision);

            List<RevisionRequestDto> responses = new List<RevisionRequestDto>();
            // Each case narrows the query once to its whole window, then queries again for each
            // bucket inside its loop.
            switch (type)
            {
                case "weekly":
                    var lastWeekStart = DateTime.UtcNow.Date.AddDays(-7);
                    var lastWeekEnd = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);
                     // Rows with no RevisionDateTime fail both comparisons and drop out, so the
                     // .Value reads in the loop work only on dated rows.
                     documents = documents.Where(r => r.RevisionDateTime >= lastWeekStart && r.RevisionDateTime <= lastWeekEnd);
                    // Seven buckets, today last; the labels are weekday names and therefore do not
                    // repeat within the week.
                    for (int i = 1; i <= 7; i++)
                    {
                        RevisionRequestDto responseDto = new RevisionRequestDto();
                        var currentDate = lastWeekStart.AddDays(i);
                        // The day test compares date parts only, so a revision logged at any time
                        // on currentDate falls in that bucket.
                        var revisions = documents
                            .Where(x => x.RevisionDateTime.Value.Date == currentDate.Date)
                            .ToList();
                        responseDto.day = currentDate.ToString("ddd");
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        // Each distinct request-type name that day adds one breakdown item; a day
                        // with no revisions adds none here.
                        foreach (var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult);
                        responses.Add(responseDto);
                    }
                    break;
                case "monthly":
                    // The same span as the other monthly reports: from this day last month through
                    // the end of today.
                    var firstDayOfLastMonth = DateTime.UtcNow.AddMonths(-1).Date;
                    var lastDayOfLastMonth = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                    TimeSpan differenceMonht = lastDayOfLastMonth - firstDayOfLastMonth;
                    // With a 30-day span, Days is 30 and the value is 31, so the loop below builds
                    // 30 daily buckets.
                    int numberOfDaysMonth = differenceMonht.Days + 1;
                    documents = documents.Where(r => r.RevisionDateTime >= firstDayOfLastMonth && r.RevisionDateTime <= lastDayOfLastMonth);
                    // The loop starts at 1, so the start day is not given a bucket of its own.
                    for (int i = 1; i < numberOfDaysMonth; i++)
                    {
                        RevisionRequestDto responseDto = new RevisionRequestDto();
                        var currentDate = firstDayOfLastMonth.AddDays(i);
                        var revisions = documents
                            .Where(x => x.RevisionDateTime.Value.Date == currentDate.Date)
                            .ToList();
                        responseDto.day = currentDate.ToString("dd");
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        foreach (var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult);
                        responses.Add(responseDto);
                    }
                    break;

                case "custom":
                    // Parsing is repeated in each builder; an invalid from or to throws here
                    // before any query runs.
                    DateTime fromDate = DateTime.Parse(from);
                    DateTime toDate = DateTime.Parse(to);
                   documents = documents.Where(r => r.RevisionDateTime >= fromDate && r.RevisionDateTime <= toDate);


                    TimeSpan difference = toDate - fromDate;
                    // The count is whole days between the parsed values plus one, so a time of day
                    // on either bound can shift it by one.
                    int numberOfDays = difference.Days + 1;

                    // One query per day, so a long custom range costs a matching number of round
                    // trips.
                    for (int i = 0; i < numberOfDays; i++)
                    {
                        RevisionRequestDto responseDto = new RevisionRequestDto();
                        var currentDate = fromDate.AddDays(i);
                        var revisions = documents
                            .Where(x => x.RevisionDateTime.Value.Date == currentDate.Date)
                            .ToList();
                        responseDto.day = currentDate.ToString("dd");
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        foreach (var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult);
                        responses.Add(responseDto);
                    }
                    break;

                case "quarterly":
                    // Three months back on today's date, at midnight, through the last tick of
                    // today.
                    var threeMonthsAgo = DateTime.UtcNow.Date.AddMonths(-3).Date;
                    var endOfToday = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                    documents = documents.Where(r => r.RevisionDateTime >= threeMonthsAgo && r.RevisionDateTime <= endOfToday);
                    // i = 0 is the current month, and i = 2 is the month two before it.
                    for (int i = 0; i < 3; i++)
                    {
                        // The first of the current UTC month is recomputed on each pass; at month
                        // end the bucket start then comes from UtcNow at that moment.
                        var startOfMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-i);
                        var endOfMonth = startOfMonth.AddMonths(1).AddTicks(-1);
                        var revisions = documents
                            .Where(x => x.RevisionDateTime.Value.Date >= startOfMonth.Date && x.RevisionDateTime.Value.Date <= endOfMonth.Date)
                            .ToList();
                        RevisionRequestDto responseDto = new RevisionRequestDto();

                        // Each bucket is labelled by its month only, newest month first.
                        responseDto.day = startOfMonth.ToString("MMM");
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        foreach (var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult); 
                        responses.Add(responseDto);
                    }
                    break;

                case "yearly":
                    // The window runs from a year ago today, at midnight, through the end of
                    // today.
                    var lastYearStart = DateTime.UtcNow.Date.AddYears(-1).Date;
                    var lastDayOfLastYear = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                    documents = documents.Where(r => r.RevisionDateTime >= lastYearStart && r.RevisionDateTime <= lastDayOfLastYear);


                    // Twelve buckets at one query each, current month first.
                    for (int i = 0; i < 12; i++)
                    {
                        var startOfMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-i);
                        // The last day of the month at midnight; the .Date comparisons make this
                        // cover the whole day.
                        var endOfMonth = startOfMonth.AddMonths(1).AddDays(-1);
                        RevisionRequestDto responseDto = new RevisionRequestDto();
                        var revisions = documents
                            .Where(x => x.RevisionDateTime.Value.Date >= startOfMonth.Date && x.RevisionDateTime.Value.Date <= endOfMonth.Date)
                            .ToList();
                        responseDto.day = startOfMonth.ToString("MMM");
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        foreach (var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult);
                        responses.Add(responseDto);
                    }
                    break;
                // Repeats the weekly case for any other type value.
                default:
                    var dlastWeekStart = DateTime.UtcNow.Date.AddDays(-7);
                    var dlastWeekEnd = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);
                     documents = documents.Where(r => r.RevisionDateTime >= dlastWeekStart && r.RevisionDateTime <= dlastWeekEnd);
                    for (int i = 1; i <= 7; i++)
                    {
                        RevisionRequestDto responseDto = new RevisionRequestDto();
                        var currentDate = dlastWeekStart.AddDays(i);
                        var revisions = documents
                            .Where(x => x.RevisionDateTime.Value.Date == currentDate.Date)
                            .ToList();
                        responseDto.day = currentDate.ToString("ddd");
                        responseDto.TotalCount = revisions.Count();
                        // Group by the request type name and count occurrences
                        var groupedResults = revisions
                        .GroupBy(person => person.RequestType.Name)
                        .Select(group => new RevisionRequestTypesDto
                        {
                            Name = group.Key,
                            Count = group.Count()
                        });
                        foreach (var groupedResult in groupedResults)
                            responseDto.revisionRequestTypesDtos.Add(groupedResult);
                        responses.Add(responseDto);
                    }
                    break;
            }
            // Gives every entry with an empty breakdown one zero-count item, as DeclinedRequests
            // does.
            if (responses.Count > 0)
            {
                foreach (var msg in responses)
                {
                    if(msg.revisionRequestTypesDtos.Count==0)
                    {
                        msg.revisionRequestTypesDtos.Add(new RevisionRequestTypesDto { Name="Test",Count=0});
                    }
                }
            }
            // The list comes back typed as object, in bucket order.
            return responses;
        }

        /// <summary>
        /// Gives per-workspace status totals for one organization. Each workspace with at least one
        /// document created in the window takes one position in every list, and a given index in
        /// the count lists and in WorkSpaces refers to the same workspace.
        /// </summary>
        public async Task<object> WorkProgress(string type, string? from, string? to, int organizationID)
        {
            // Loads every workspace of the organization with all its documents in one query and
            // then does all date filtering in memory, so the cost grows with the organization's
            // total document count rather than with the window.
            var organizations = await _context.Organizations.Where(o => o.Id == organizationID).Include(o => o.Workspaces).ThenInclude(w => w.Documents).SelectMany(o => o.Workspaces.Select(w => new { Workspace = w, Documents = w.Documents })).ToListAsync();

            // The six lists are filled in lockstep, one element per qualifying workspace, so they
            // always end up the same length.
            List<int> sentCounts = new List<int>();
            List<int> completedCounts = new List<int>();
            List<int> declinedCounts = new List<int>();
            List<int> expiredCounts = new List<int>();
            List<int> revisedCounts = new List<int>();
            List<string> names = new List<string>();
            DTO.Reports.WorkProgressDto workProgress = new DTO.Reports.WorkProgressDto();

            // No per-day buckets here: each case only picks its window, and a workspace's counts
            // are totals over that whole window.
            switch (type)
            {
                case "weekly":
                    // Seven days back at midnight through the last tick of today.
                    var lastWeekStart = DateTime.UtcNow.Date.AddDays(-7);
                    var lastWeekEnd = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);
                    // Any drops workspaces with nothing in the window, and the Select keeps only
                    // in-window documents, so older documents never reach the counts.
                    var documentsWithCreatedAtInRange = organizations
                        .Where(x => x.Documents.Any(d => d.CreatedAt >= lastWeekStart && d.CreatedAt <= lastWeekEnd))
                        .Select(x => new { x.Workspace, Documents = x.Documents.Where(d => d.CreatedAt >= lastWeekStart && d.CreatedAt <= lastWeekEnd).ToList() });
                    // Each item is one workspace with its filtered documents, and all five counts
                    // come from that same list; statuses other than these five, such as Draft or
                    // Viewed, are not reported.
                    foreach (var organization in documentsWithCreatedAtInRange)
                    {
                        sentCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Sent));
                        completedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Completed));
                        declinedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Declined));
                        expiredCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Expired));
                        revisedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest));
                        // The title is appended last, at the same index as the counts just added
                        // for this workspace.
                        names.Add(organization.Workspace.Title);
                    }
                    break;
                case "monthly":
                    // From this day last month through the end of today, as one total per
                    // workspace.
                    var firstDayOfLastMonth = DateTime.UtcNow.AddMonths(-1).Date;
                    var lastDayOfLastMonth = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);
                    var documentsWithCreatedAtInLastMonth = organizations
                        .Where(x => x.Documents.Any(d => d.CreatedAt >= firstDayOfLastMonth && d.CreatedAt <= lastDayOfLastMonth))
                        .Select(x => new { x.Workspace, Documents = x.Documents.Where(d => d.CreatedAt >= firstDayOfLastMonth && d.CreatedAt <= lastDayOfLastMonth).ToList() });
                    foreach (var organization in documentsWithCreatedAtInLastMonth)
                    {
                        sentCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Sent));
                        completedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Completed));
                        declinedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Declined));
                        expiredCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Expired));
                        revisedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest));
                        names.Add(organization.Workspace.Title);
                    }
                    break;
                case "quarterly":
                    // The last three months up to today form one window here, not three
                    // calendar-month buckets.
                    var threeMonthsAgo = DateTime.UtcNow.Date.AddMonths(-3).Date;
                    var endOfToday = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                     // A workspace whose only documents are older than three months is left out,
                     // rather than listed with zeros.
                     var documentsWithCreatedAtInLast3Months = organizations
                        .Where(x => x.Documents.Any(d => d.CreatedAt >= threeMonthsAgo && d.CreatedAt <= endOfToday))
                        .Select(x => new { x.Workspace, Documents = x.Documents.Where(d => d.CreatedAt >= threeMonthsAgo && d.CreatedAt <= endOfToday).ToList() });
                    foreach (var organization in documentsWithCreatedAtInLast3Months)
                    {
                        sentCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Sent));
                        completedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Completed));
                        declinedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Declined));
                        expiredCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Expired));
                        revisedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest));
                        names.Add(organization.Workspace.Title);
                    }
                    break;
                case "yearly":
                    // From a year ago today through the end of today.
                    var lastYearStart = DateTime.UtcNow.Date.AddYears(-1).Date;
                    var lastDayOfLastYear = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                    var documentsWithCreatedAtInRangeLastYear = organizations
                        .Where(x => x.Documents.Any(d => d.CreatedAt >= lastYearStart && d.CreatedAt <= lastDayOfLastYear))
                        .Select(x => new { x.Workspace, Documents = x.Documents.Where(d => d.CreatedAt >= lastYearStart && d.CreatedAt <= lastDayOfLastYear).ToList() });
                    foreach (var organization in documentsWithCreatedAtInRangeLastYear)
                    {
                        sentCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Sent));
                        completedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Completed));
                        declinedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Declined));
                        expiredCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Expired));
                        revisedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest));
                        names.Add(organization.Workspace.Title);
                    }
                    break;
                case "custom":
                    // The filter runs in memory, so comparisons follow .NET DateTime rules, which
                    // compare ticks and ignore Kind.
                    DateTime fromDate = DateTime.Parse(from);
                    DateTime toDate = DateTime.Parse(to);

                    var documentsWithCreatedAtInCustomRange = organizations
                        .Where(x => x.Documents.Any(d => d.CreatedAt >= fromDate && d.CreatedAt <= toDate))
                        .Select(x => new { x.Workspace, Documents = x.Documents.Where(d => d.CreatedAt >= fromDate && d.CreatedAt <= toDate).ToList() });
                    foreach (var organization in documentsWithCreatedAtInCustomRange)
                    {
                        sentCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Sent));
                        completedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Completed));
                        declinedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Declined));
                        expiredCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Expired));
                        revisedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest));
                        names.Add(organization.Workspace.Title);
                    }
                    break;
                // Treats any other type as weekly.
                default:
                    var dlastWeekStart = DateTime.UtcNow.Date.AddDays(-7);
                    var dlastWeekEnd = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);
                    var ddocumentsWithCreatedAtInRange = organizations
                        .Where(x => x.Documents.Any(d => d.CreatedAt >= dlastWeekStart && d.CreatedAt <= dlastWeekEnd))
                        .Select(x => new { x.Workspace, Documents = x.Documents.Where(d => d.CreatedAt >= dlastWeekStart && d.CreatedAt <= dlastWeekEnd).ToList() });
                    foreach (var organization in ddocumentsWithCreatedAtInRange)
                    {
                        sentCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Sent));
                        completedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Completed));
                        declinedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Declined));
                        expiredCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.Expired));
                        revisedCounts.Add(organization.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest));
                        names.Add(organization.Workspace.Title);
                    }
                    break;
            }

            // The lists are assigned as they are; with no qualifying workspace each is empty
            // rather than null.
            workProgress.SentCount = sentCounts;
            workProgress.CompletedCount = completedCounts;
            workProgress.DeclinedCount = declinedCounts;
            workProgress.ExpiredCount = expiredCounts;
            workProgress.RevisedCount = revisedCounts;
            workProgress.WorkSpaces = names;
            return workProgress;
        }

        /// <summary>
        /// Gives per-status document counts for the workspace, bucketed by creation date. It
        /// returns a dictionary keyed by status name, and each value pairs that status's count list
        /// with the shared label list.
        /// </summary>
        public async Task<object> Documents(string type, string? from, string? to, int workspaceId)
        {
            // Labels and counts are initialized

            var documents = _context.Documents.Where(d => d.WorkspaceId == workspaceId && d.IsDeleted == false);
            // These eight status queries are built from the workspace query as it stands here,
            // excluding soft-deleted rows, and each bucket below counts directly from them with
            // its own date predicate.
            var draftdocuments = documents.Where(r => r.Status == DocumentStatus.Draft);
            var sentdocuments = documents.Where(r => r.Status == DocumentStatus.Sent);
            var viewdocuments = documents.Where(r => r.Status == DocumentStatus.Viewed);
            var revisedocuments = documents.Where(r => r.Status == DocumentStatus.RevisionRequest);

            var completeddocuments = documents.Where(r => r.Status == DocumentStatus.Completed);
            var declineddocuments = documents.Where(r => r.Status == DocumentStatus.Declined);
            var cancelleddocuments = documents.Where(r => r.Status == DocumentStatus.Cancelled);
            var expireddocuments = documents.Where(r => r.Status == DocumentStatus.Expired);

            // Each of the eight count lists and day gets one element per bucket, so position k
            // refers to the same bucket in all of them.
            List<int> draftCounts = new List<int>();
            List<int> sentCounts = new List<int>();
            List<int> viewCounts = new List<int>();
            List<int> revisedCounts = new List<int>();
            List<int> completedCounts = new List<int>();
            List<int> declinedCounts = new List<int>();
            List<int> cancelledCounts = new List<int>();
            List<int> expiredCounts = new List<int>();
            // One label list is shared by every dictionary value rather than copied, so all eight
            // entries point at the same labels.
            List<string> day = new List<string>();

            // Keys are the names the caller reads; the cancelled entry is stored under
            // cancelledCounts, ending in s, while the others use the singular Count.
            Dictionary<string, DoumentReportsDto> dict = new Dictionary<string, DoumentReportsDto>();

            // Each case fills the lists bucket by bucket and then adds the same eight keys.
            switch (type)
            {
                case "weekly":
                    var lastWeekStart = DateTime.UtcNow.Date.AddDays(-7);
                    // Seven days back at midnight through the last tick of today.
                    var lastWeekEnd = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);


                     documents = documents.Where(r => r.CreatedAt >= lastWeekStart && r.CreatedAt <= lastWeekEnd);
                    
                    // Each iteration issues eight COUNT queries, one per status, so the weekly
                    // report runs 56 of them.
                    for (int i = 1; i <= 7; i++)
                    {
                        var currentDate = lastWeekStart.AddDays(i);
                        // Compares date parts only, so a document created at any time on
                        // currentDate counts once in that bucket.
                        var draftCount = draftdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var sentCount = sentdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var viewCount = viewdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var revisionCount = revisedocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var completedCount = completeddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var declinedCount = declineddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var cancelledCount = cancelleddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var expiredCount = expireddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);


                        draftCounts.Add(draftCount);
                        sentCounts.Add(sentCount);
                        viewCounts.Add(viewCount);
                        revisedCounts.Add(revisionCount);
                        completedCounts.Add(completedCount);
                        declinedCounts.Add(declinedCount);
                        cancelledCounts.Add(cancelledCount);
                        expiredCounts.Add(expiredCount);
                        // Weekday labels, oldest day first and today last.
                        day.Add(currentDate.ToString("ddd"));
                    }
                    // Dictionary.Add throws on a duplicate key, but each case runs once and adds
                    // eight distinct keys.
                    dict.Add("draftCount", new DoumentReportsDto { count = draftCounts, days = day });
                    dict.Add("sentCount", new DoumentReportsDto { count = sentCounts, days = day });
                    dict.Add("viewCount", new DoumentReportsDto { count = viewCounts, days = day });
                    dict.Add("revisedCount", new DoumentReportsDto { count = revisedCounts, days = day });
                    dict.Add("completedCount", new DoumentReportsDto { count = completedCounts, days = day });
                    dict.Add("declinedCount", new DoumentReportsDto { count = declinedCounts, days = day });
                    dict.Add("cancelledCounts", new DoumentReportsDto { count = cancelledCounts, days = day });
                    dict.Add("expiredCount", new DoumentReportsDto { count = expiredCounts, days = day });
                    break;
                case "monthly":
                    // From this day last month, at midnight, through the end of today.
                    var firstDayOfLastMonth = DateTime.UtcNow.AddMonths(-1).Date;
                    var lastDayOfLastMonth = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                    TimeSpan differenceMonht = lastDayOfLastMonth - firstDayOfLastMonth;
                    // Days truncates the span, which ends one tick before the next midnight, and
                    // adding 1 makes this the loop's exclusive upper bound.
                    int numberOfDaysMonth = differenceMonht.Days + 1;

                    documents = documents.Where(r => r.CreatedAt >= firstDayOfLastMonth && r.CreatedAt <= lastDayOfLastMonth);


                    // With a 31-day span the loop runs 31 times and issues 248 count queries, and
                    // the start day gets no bucket.
                    for (int i = 1; i < numberOfDaysMonth; i++)
                    {
                        var currentDate = firstDayOfLastMonth.AddDays(i);
                        var draftCount = draftdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var sentCount = sentdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var viewCount = viewdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var revisionCount = revisedocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var completedCount = completeddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var declinedCount = declineddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var cancelledCount = cancelleddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var expiredCount = expireddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);

                        draftCounts.Add(draftCount);
                        sentCounts.Add(sentCount);
                        viewCounts.Add(viewCount);
                        revisedCounts.Add(revisionCount);
                        completedCounts.Add(completedCount);
                        declinedCounts.Add(declinedCount);
                        cancelledCounts.Add(cancelledCount);
                        expiredCounts.Add(expiredCount);
                        // Day-of-month labels, so buckets from two months sit side by side without
                        // the month name.
                        day.Add(currentDate.ToString("dd"));
                    }
                    dict.Add("draftCount", new DoumentReportsDto { count = draftCounts, days = day });
                    dict.Add("sentCount", new DoumentReportsDto { count = sentCounts, days = day });
                    dict.Add("viewCount", new DoumentReportsDto { count = viewCounts, days = day });
                    dict.Add("revisedCount", new DoumentReportsDto { count = revisedCounts, days = day });
                    dict.Add("completedCount", new DoumentReportsDto { count = completedCounts, days = day });
                    dict.Add("declinedCount", new DoumentReportsDto { count = declinedCounts, days = day });
                    dict.Add("cancelledCounts", new DoumentReportsDto { count = cancelledCounts, days = day });
                    dict.Add("expiredCount", new DoumentReportsDto { count = expiredCounts, days = day });
                    break;

                case "custom":
                    // Throws on null or unparsable from or to before any count runs.
                    DateTime fromDate = DateTime.Parse(from);
                    DateTime toDate = DateTime.Parse(to);
                     documents = documents.Where(r => r.CreatedAt >= fromDate && r.CreatedAt <= toDate);

                    TimeSpan difference = toDate - fromDate;
                    // Midnight to midnight three days later gives 4 buckets; a reversed range
                    // gives none, leaving every list empty.
                    int numberOfDays = difference.Days + 1;

                    // Starting at 0 gives the from day its own bucket.
                    for (int i = 0; i < numberOfDays; i++)
                    {
                        var currentDate = fromDate.AddDays(i);
                        var draftCount = draftdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var sentCount = sentdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var viewCount = viewdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var revisionCount = revisedocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var completedCount = completeddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var declinedCount = declineddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var cancelledCount = cancelleddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var expiredCount = expireddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);

                        draftCounts.Add(draftCount);
                        sentCounts.Add(sentCount);
                        viewCounts.Add(viewCount);
                        revisedCounts.Add(revisionCount);
                        completedCounts.Add(completedCount);
                        declinedCounts.Add(declinedCount);
                        cancelledCounts.Add(cancelledCount);
                        expiredCounts.Add(expiredCount);
                        day.Add(currentDate.ToString("dd"));
                    }
                    dict.Add("draftCount", new DoumentReportsDto { count = draftCounts, days = day });
                    dict.Add("sentCount", new DoumentReportsDto { count = sentCounts, days = day });
                    dict.Add("viewCount", new DoumentReportsDto { count = viewCounts, days = day });
                    dict.Add("revisedCount", new DoumentReportsDto { count = revisedCounts, days = day });
                    dict.Add("completedCount", new DoumentReportsDto { count = completedCounts, days = day });
                    dict.Add("declinedCount", new DoumentReportsDto { count = declinedCounts, days = day });
                    dict.Add("cancelledCounts", new DoumentReportsDto { count = cancelledCounts, days = day });
                    dict.Add("expiredCount", new DoumentReportsDto { count = expiredCounts, days = day });
                    break;

                case "quarterly":
                    // Three months back on today's date through the end of today.
                    var threeMonthsAgo = DateTime.UtcNow.Date.AddMonths(-3).Date;
                    var endOfToday = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                    documents=documents.Where(r => r.CreatedAt >= threeMonthsAgo && r.CreatedAt <= endOfToday);
                    // Three buckets, current month first, so 24 count queries in all.
                    for (int i = 0; i < 3; i++)
                    {
                        // The first of the current UTC month, stepped back i months.
                        var startOfMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-i);


                        var endOfMonth = startOfMonth.AddMonths(1).AddTicks(-1);

                        // Month membership is tested on date parts, so the last day of the month
                        // counts even though endOfMonth carries a time of day.
                        var draftCount = draftdocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var sentCount = sentdocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var viewCount = viewdocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var revisionCount = revisedocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var completedCount = completeddocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var declinedCount = declineddocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var cancelledCount = cancelleddocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var expiredCount = expireddocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);

                        draftCounts.Add(draftCount);
                        sentCounts.Add(sentCount);
                        viewCounts.Add(viewCount);
                        revisedCounts.Add(revisionCount);
                        completedCounts.Add(completedCount);
                        declinedCounts.Add(declinedCount);
                        cancelledCounts.Add(cancelledCount);
                        expiredCounts.Add(expiredCount);
                        // Month-name labels, newest first.
                        day.Add(startOfMonth.ToString("MMM"));

                    }
                    dict.Add("draftCount", new DoumentReportsDto { count = draftCounts, days = day });
                    dict.Add("sentCount", new DoumentReportsDto { count = sentCounts, days = day });
                    dict.Add("viewCount", new DoumentReportsDto { count = viewCounts, days = day });
                    dict.Add("revisedCount", new DoumentReportsDto { count = revisedCounts, days = day });
                    dict.Add("completedCount", new DoumentReportsDto { count = completedCounts, days = day });
                    dict.Add("declinedCount", new DoumentReportsDto { count = declinedCounts, days = day });
                    dict.Add("cancelledCounts", new DoumentReportsDto { count = cancelledCounts, days = day });
                    dict.Add("expiredCount", new DoumentReportsDto { count = expiredCounts, days = day });
                    break;

                case "yearly":
                    // This window runs from 365 days back to today's midnight, unlike the one-year
                    // spans the other yearly reports use.
                    var lastYearStart = DateTime.UtcNow.Date.AddDays(-365).Date;
                    var lastDayOfLastYear = DateTime.UtcNow.Date;
                    documents = documents.Where(r => r.CreatedAt >= lastYearStart && r.CreatedAt <= lastDayOfLastYear);

                    // Twelve months times eight statuses makes 96 count queries.
                    for (int i = 0; i < 12; i++)
                    {
                        var startOfMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-i);
                        // The month's last day at midnight; with .Date comparisons the whole day
                        // is included.
                        var endOfMonth = startOfMonth.AddMonths(1).AddDays(-1);

                        var draftCount = draftdocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var sentCount = sentdocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var viewCount = viewdocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var revisionCount = revisedocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var completedCount = completeddocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var declinedCount = declineddocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var cancelledCount = cancelleddocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);
                        var expiredCount = expireddocuments.Count(r => r.CreatedAt.Date >= startOfMonth.Date && r.CreatedAt.Date <= endOfMonth.Date);

                        draftCounts.Add(draftCount);
                        sentCounts.Add(sentCount);
                        viewCounts.Add(viewCount);
                        revisedCounts.Add(revisionCount);
                        completedCounts.Add(completedCount);
                        declinedCounts.Add(declinedCount);
                        cancelledCounts.Add(cancelledCount);
                        expiredCounts.Add(expiredCount);
                        // Labels are abbreviated month names, newest first.
                        day.Add(startOfMonth.ToString("MMM"));
                    }
                    dict.Add("draftCount", new DoumentReportsDto { count = draftCounts, days = day });
                    dict.Add("sentCount", new DoumentReportsDto { count = sentCounts, days = day });
                    dict.Add("viewCount", new DoumentReportsDto { count = viewCounts, days = day });
                    dict.Add("revisedCount", new DoumentReportsDto { count = revisedCounts, days = day });
                    dict.Add("completedCount", new DoumentReportsDto { count = completedCounts, days = day });
                    dict.Add("declinedCount", new DoumentReportsDto { count = declinedCounts, days = day });
                    dict.Add("cancelledCounts", new DoumentReportsDto { count = cancelledCounts, days = day });
                    dict.Add("expiredCount", new DoumentReportsDto { count = expiredCounts, days = day });
                    break;
                default:
                    // Repeats the weekly case for null or unrecognized type values.
                    var dlastWeekStart = DateTime.UtcNow.Date.AddDays(-7);
                    var dlastWeekEnd = DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

                     documents = documents.Where(r => r.CreatedAt >= dlastWeekStart && r.CreatedAt <= dlastWeekEnd);

                    for (int i = 1; i <= 7; i++)
                    {
                        var currentDate = dlastWeekStart.AddDays(i);
                        var draftCount = draftdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var sentCount = sentdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var viewCount = viewdocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var revisionCount = revisedocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var completedCount = completeddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var declinedCount = declineddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var cancelledCount = cancelleddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);
                        var expiredCount = expireddocuments.Count(r => r.CreatedAt.Date == currentDate.Date);

                        draftCounts.Add(draftCount);
                        sentCounts.Add(sentCount);
                        viewCounts.Add(viewCount);
                        revisedCounts.Add(revisionCount);
                        completedCounts.Add(completedCount);
                        declinedCounts.Add(declinedCount);
                        cancelledCounts.Add(cancelledCount);
                        expiredCounts.Add(expiredCount);
                        day.Add(currentDate.ToString("ddd"));
                    }
                    dict.Add("draftCount", new DoumentReportsDto { count = draftCounts, days = day });
                    dict.Add("sentCount", new DoumentReportsDto { count = sentCounts, days = day });
                    dict.Add("viewCount", new DoumentReportsDto { count = viewCounts, days = day });
                    dict.Add("revisedCount", new DoumentReportsDto { count = revisedCounts, days = day });
                    dict.Add("completedCount", new DoumentReportsDto { count = completedCounts, days = day });
                    dict.Add("declinedCount", new DoumentReportsDto { count = declinedCounts, days = day });
                    dict.Add("cancelledCounts", new DoumentReportsDto { count = cancelledCounts, days = day });
                    dict.Add("expiredCount", new DoumentReportsDto { count = expiredCounts, days = day });
                    break;
            }
            // Returned as object; the caller receives the dictionary itself.
            return dict;
        }

        /// <summary>
        /// Builds a zip of per-status CSV files; each file lists every day from from through to
        /// with the number of documents created that day in that status, across all workspaces of
        /// the selected workspace's organization.
        /// </summary>
        public async Task<byte[]> DownloadCsv(string from, string to, List<DocumentStatus> typeList)
        {
            int userId = _jwtToken.ExtractUserId();
            User user = await _context.Users.FindAsync(userId);
            // Workspace is included so that its OrganizationId can be read without a second query.
            UserWorkspace activeWorkspace = await _context.UserWorkspaces.Include(x=>x.Workspace).Where(uw => uw.IsSelected == true && uw.UserId == userId).FirstOrDefaultAsync();
            // With no selected workspace the result is an empty byte array rather than an error.
            if (activeWorkspace == null)
                return Array.Empty<byte>();
            int organizationId = activeWorkspace.Workspace.OrganizationId;
            // The scope widens here from the selected workspace to its whole organization; the
            // Workspace navigation becomes a join in the SQL.
            var documents = _context.Documents.Where(d => d.Workspace.OrganizationId == organizationId);
            // Both bounds are required; Parse throws on null or unparsable text.
            DateTime fromDate = DateTime.Parse(from);
            DateTime toDate = DateTime.Parse(to);
            // An inclusive range on the exact parsed values narrows every later count query.
            documents = documents.Where(r => r.CreatedAt >= fromDate && r.CreatedAt <= toDate);
            // Whole days between the bounds plus one; with from and to a week apart at the same
            // time this gives 8 rows per file, and a reversed range gives none.
            int numberOfDays = (toDate - fromDate).Days + 1;

            // When the helper returns null, a fixed zone and format are used instead; the format
            // is in the helper's own notation and goes through ConvertToDotNetDateFormat before
            // use.
            var timezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
            var dateformat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";

            // key: document status, value: csv file
            var csvFiles = new Dictionary<string, string>();

            // Each requested status becomes one CSV; listing a status twice makes csvFiles.Add
            // throw, because its key repeats.
            foreach (var type in typeList)
            {
                var csvData = new List<object>();

                // Rows run oldest first, one per day, including days with zero documents.
                for (int i = 0; i < numberOfDays; i++)
                {
                    var currentDate = fromDate.AddDays(i);
                    // Rebuilding the status filter each day leaves the SQL unchanged in effect;
                    // every row still costs one COUNT query, so the export runs statuses times
                    // days queries.
                    var docs = documents.Where(d => d.Status == type);

                    // Date parts only, so every document created on currentDate is counted in that
                    // row.
                    var count = docs.Count(r => r.CreatedAt.Date == currentDate.Date);

                    // Only the row label is converted to the configured zone; the count above uses
                    // currentDate's date as given.
                    var startDateTime = _timezoneHelper.ConvertToLocalTime(currentDate, timezone);
                    // The helper's format string is translated to a .NET pattern before
                    // formatting.
                    var formattedDate = startDateTime.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateformat));

                    // Add the date and document count to the list of objects (keyed by column name,
                    // the row shape CsvWriter takes without a [CsvRecord] type)
                    csvData.Add(new Dictionary<string, object>
                    {
                        ["Date"] = formattedDate,
                        ["Total"] = count
                    });
                }
                // Each status's rows become one complete CSV string in memory.
                var csvfile = WriteCsv(csvData);
                // The enum name becomes the key, and MergeFiles turns it into the file name inside
                // the zip.
                csvFiles.Add(type.ToString(), csvfile);
            }
            
            // The dictionary is empty only when typeList was empty; any listed status produces a
            // file, even one with no rows.
            if (csvFiles.Count > 0)
            {
                var zipfile = await MergeFiles(csvFiles);
                return zipfile;
            }
            else
            {
                return Array.Empty<byte>();
            }
        }

        /// <summary>
        /// Turns the row objects into one CSV string held in memory; DownloadCsv calls it once per
        /// status.
        /// </summary>
        private string WriteCsv(IEnumerable<object> data)
        {
            // Comma separated, invariant culture (CsvWriterOptions.Default); disposing the writer
            // flushes it into stringWriter.
            using var stringWriter = new StringWriter();
            using (var csvWriter = CsvWriter.Create(stringWriter, CsvWriterOptions.Default, true))
            {
                csvWriter.WriteRecords(data);
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Turns name-to-content pairs into zip bytes by staging them as files in a fresh temporary
        /// directory and archiving that directory.
        /// </summary>
        private async Task<byte[]> MergeFiles(Dictionary<String, String> dict)
        {
            // Create a temporary directory to store the files
            string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // A new GUID for each call keeps concurrent exports from sharing a folder.
            Directory.CreateDirectory(tempDir);
            // Write each CSV file to a temporary file
            foreach (var pair in dict)
            {
                // Keys become file names, so they must be valid in a path; the dictionary already
                // keeps them distinct.
                string filePath = Path.Combine(tempDir, $"{pair.Key}.csv");
                // WriteAllText writes the text as UTF-8 without a byte order mark and replaces any
                // existing file.
                System.IO.File.WriteAllText(filePath, pair.Value);
            }

            // Compress the directory containing the files
            string zipFilePath = Path.Combine(Path.GetTempPath(), $"MultipleFiles{Guid.NewGuid()}.zip");
            // The archive goes to the temp root, outside tempDir, so it is not among the files
            // being compressed; entries sit at the archive root because this overload leaves out
            // the base directory.
            ZipFile.CreateFromDirectory(tempDir, zipFilePath);
            // The whole archive is read into memory before both temporary paths are removed.
            byte[] zipBytes = System.IO.File.ReadAllBytes(zipFilePath);
            // Recursive delete removes the staged CSV files together with their folder.
            Directory.Delete(tempDir, true);
            System.IO.File.Delete(zipFilePath);
            return zipBytes;
        }
    }
}
