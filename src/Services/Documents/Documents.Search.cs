/*
 * Finds documents in one organization that the signed-in user reaches through workspace
 * membership, matching the query case-insensitively against titles or assignee emails, and returns
 * them grouped by workspace.
 */
using e_signature_dotnet.src.Configurations.Enums;
using System.Linq.Expressions;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;


namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {

        public async Task<ResponseType> SearchDocument(int organizationId, string query)
        {
            try
            {
                var authUserId = _jwtToken.ExtractUserId();

                // Only memberships in workspaces of the given organization count, so a user with
                // none there gets an empty list and no documents.
                var assignedWorkspacesIds = await _dbContext.UserWorkspaces
                .AsNoTracking()
                .Include(x => x.Workspace)
                .AsNoTracking()
                .Where(x => x.UserId == authUserId && x.Workspace.OrganizationId == organizationId)
                .Select(x => x.WorkspaceId)
                .ToListAsync();


                // Identity resolution lets documents that share a workspace point to one Workspace
                // object, which the grouping below keys on.
                var documents = await _dbContext.Documents
                .AsNoTracking()
                .Include(d => d.Assignees)
                .AsNoTracking()
                .Include(x => x.Workspace)
                .AsNoTracking()
                .Include(x => x.Creator)
                .AsNoTracking()
                .Include(x => x.Initiator)
                .AsNoTrackingWithIdentityResolution()
                .Where(x => assignedWorkspacesIds.Contains(x.WorkspaceId) && (x.Title.ToLower().Contains(query.ToLower()) || x.Assignees.Any(x => x.Email.ToLower().Contains(query.ToLower()))))
                .ToListAsync();

                // The grouping runs in memory on the loaded list, and each group holds one
                // workspace's matching documents.
                var documentGroupedByWorkspace = documents.GroupBy(x => x.Workspace).ToList();




                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Documents fetched successfully.",
                    Data = documentGroupedByWorkspace,
                };
            }
            catch (Exception ex)
            {
                // Any failure comes back as status 500 with the exception message instead of being
                // thrown.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }

        }
    }
}
