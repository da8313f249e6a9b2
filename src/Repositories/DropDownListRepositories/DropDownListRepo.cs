/*
 * Supplies lookup data for dropdowns: the roles owned by the logged-in user's account owner, and
 * the request types enabled for a document's workspace. Roles are found from the user id in the
 * JWT, resolved to the parent account. Request types are filtered by the document's workspace and
 * optionally by mode, then wrapped in a status-coded ResponseType.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.src.Repositories.DropDownListRepositories;

public class DropDownListRepo : IDropDownListRepo
{
    private readonly DatabaseContext _dbContext;
    private readonly IJwtToken _jwtToken;

    public DropDownListRepo(DatabaseContext dbContext, IJwtToken jwtToken)
    {
        _dbContext = dbContext;
        _jwtToken = jwtToken;
    }
    public async Task<List<Role>> GetRolesAsync()
    {
        int loggedInUserId = _jwtToken.ExtractUserId();
        User? user = await _dbContext.Users.FindAsync(loggedInUserId);
        // A user without a ParentId counts as the account owner, so roles are matched on its own
        // id; a user 7 with ParentId 3 gets roles whose UserId is 3.
        int parentId = user.ParentId ?? user.Id;

        var roles = _dbContext.Roles.Where(r => r.UserId == parentId);

        return await roles.ToListAsync();
    }

    public async Task<ResponseType> GetRequestTypes(string type, int documentId)
    {
        try
        {
            //find doc to get workspace id
            Document? doc = await _dbContext.Documents.Where(d => d.Id == documentId).FirstOrDefaultAsync();
            if(doc == null){
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No such document found against the request type."
                };
            }
            // Builds a deferred query that runs only at ToListAsync; request types marked removed
            // are excluded.
            var requestTypes = _dbContext.RequestTypeWorkspaces
            .Include(rw => rw.RequestType)
            .Where(rw => rw.RequestType.IsRemoved == false && rw.WorkspaceId == doc.WorkspaceId)
            .Select(r => r.RequestType);

            // Any type other than exactly "decline" or "revision" (case-sensitive) leaves the
            // query unfiltered, returning every mode.
            switch (type)
            {
                case "decline":
                    requestTypes = requestTypes.Where(r => r.Type == RequestMode.Decline);
                    break;

                case "revision":
                    requestTypes = requestTypes.Where(r => r.Type == RequestMode.Revision);
                    break;
            }

            var requestTypesList = await requestTypes.ToListAsync();

            if (requestTypesList == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No such request type found"
                };
            }

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Request types fetched successfully.",
                Data = requestTypesList
            };
        }
        catch (Exception e)
        {
            // Any failure, including in the database queries, becomes a 500 carrying the exception
            // message.
            return new ResponseType
            {
                StatusCode = 500,
                Message = e.Message
            };
        }
    }
}
