/*
 * Returns the signed-in user's renewal requests as a ResponseType with HTTP-style status codes.
 * The user id from the JWT is checked against the Users table, then a timezone is resolved from
 * that id and the user's active organization. That timezone converts each request's creation time
 * while the query results are shaped.
 */
using e_signature_dotnet.Utils;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.DashboardServices
{

    public partial class DashboardServices : e_signature_dotnet.Services.DashboardServices.IDashboardServices
    {

        public async Task<ResponseType> GetRenewalsAsync()
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();
                // FindAsync looks the user up by primary key.
                var user = await _context.Users.FindAsync(userId);
                if (user == null) return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No such user found with the provided id."
                };

                // Resolved before the query because the projection needs it for every row.
                var timezone = await TimezoneHelper.GetTimezone(userId, user.ActiveOrganizationId, _context);

                // Only requests the user created (UserId) are returned, not ones assigned to them.
                var requests = await _context.RenewalRequests
                    .Include(query => query.Document)
                    .Where(query => query.UserId == userId)
                    .Select(query => new
                    {
                        query.Id,
                        query.Reason,
                        query.Message,
                        query.UserId,
                        query.AssigneeId,
                        query.DocumentId,
                        DocumentTitle = query.Document.Title,
                        DocDate = query.Document.Date,
                        CreatedAt = TimezoneHelper.ConvertToLocalTime(query.CreatedAt, timezone)
                    }).ToListAsync();

                // An empty result gives 404, so callers must read 404 as "none", not only as an
                // error.
                if (requests.Count == 0) return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No renewal requests found!"
                };

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Renewal requests fetched successfully!",
                    Data = requests
                };
            }
            catch (Exception e)
            {
                // Any failure, including database errors, becomes a 500 carrying the raw exception
                // message.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = e.Message
                };
            }
        }
    }

}
