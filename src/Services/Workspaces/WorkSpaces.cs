/*
 * Manages a user's workspaces inside organizations. It creates them with membership rows, switches
 * the selected workspace, soft-deletes or hard-deletes them after an emailed six-digit code, lists
 * and pages them, and invites or assigns users. Membership lives in UserWorkspaces rows, whose
 * IsSelected flag marks the user's current workspace, and several methods rewrite those flags
 * after a change so a remaining workspace gets selected. Deletion is a two-step sequence:
 * SendOTPEmail or SendOTPWorkspaceEmail stores a code in the user's workspaceDeletionOtp, and the
 * delete methods compare the submitted code with it. Creation works the same way through
 * WorkSpaceCreationCode, which SendOtpEmailWorkSpaceCreation sets and the OTP verification methods
 * check.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Models;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Utils.TokenClaims;
using e_signature_dotnet.DTO.OrganizationsDto;
using e_signature_dotnet.src.DTO.RoleDto;
using e_signature_dotnet.src.DTO.WorkSpaces;
using e_signature_dotnet.Utils.ObjectStorage;
using e_signature_dotnet.Utils.Mails;
using Microsoft.Extensions.Configuration;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.src.Utils.ConifgOptions;
using Microsoft.Extensions.Options;
using e_signature_dotnet.src.Services.Organizations;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace e_signature_dotnet.src.Services.Workspaces
{
    /// <summary>
    /// Derives from ControllerBase so that methods can return Ok, NotFound, Conflict and BadRequest
    /// results directly. Other methods return a ResponseType that carries the status code as a
    /// plain number instead.
    /// </summary>
    public class WorkSpaces : ControllerBase, IWorkSpaces
    {
        /// <summary>
        /// Fixed response texts. NotFoundMessage is the body of the not-found results built with
        /// ErrorModel, and DeleteMessage is returned by both single-workspace delete methods.
        /// </summary>
        private const string SuccessMessage = "Data retrieved successfully";
        private const string InviteMessage = "Invitation send successfully";
        private const string NotFoundMessage = "No data found.";
        private const string ServerErrorMessage = "Something went wrong.";
        private const string DeleteMessage = "Moved to trash.";
        private const string UpdateMessage = "Data updated successfully.";
        private const string CreateMessage = "Data created successfully.";
        /// <summary>
        /// Every query and save goes through this one context. The transactions in
        /// CreateWorkSpaceAsync, SoftRemoveAllWorkspaces and RemoveAllWorkspaces are opened on it,
        /// so all saves made between begin and commit belong to that transaction.
        /// </summary>
        private readonly DatabaseContext dbContext;
        private readonly IConfiguration _configuration;
        private readonly IJwtToken _jwtToken;
        private readonly IGoogleStorage _googleStorage;
        private readonly IObjectStorageService _objectStorageService;
        private readonly IMailSender _mailSender;
        /// <summary>
        /// Only GoogleCloudStorageBucketName is read from these options. It names the bucket that
        /// organization logos are copied from before they are embedded in emails.
        /// </summary>
        private readonly GCSConfigOptions _options;
        private readonly IEmailServices _emailService;
        private readonly ILogger<WorkSpaces> _logger;
        /// <summary>
        /// Supplies the caller's timezone, date format and time format, and converts UTC timestamps
        /// for the listing methods.
        /// </summary>
        private readonly ITimezoneHelper _timezoneHelper;
        private const string UserNotFound = "The user is not registered";
        private const string UserNotFoundInWorkspace = "The user is not registered in workspace";
        private const string workspaceNotFoundInOrg = "Workspace not found in organization";
        private const string conflictsMessage = "Failed to create organization.";
        private const string UserAssignSuccessMessage = "User successfully assign to work space";

        /// <summary>
        /// All collaborators arrive through dependency injection. The GCS options are unwrapped
        /// once here, so later changes to the bound options are not seen by this instance.
        /// </summary>
        public WorkSpaces(DatabaseContext dbContext, IConfiguration configuration, IJwtToken jwtToken, IObjectStorageService objectStorageService, IMailSender mailSender, IGoogleStorage googleStorage, IOptions<GCSConfigOptions> options, IEmailServices emailService, ILogger<WorkSpaces> logger, ITimezoneHelper timezoneHelper)
        {
            this.dbContext = dbContext;
            _configuration = configuration;
            _jwtToken = jwtToken;
            _objectStorageService = objectStorageService;
            _mailSender = mailSender;
            _googleStorage = googleStorage;
            _options = options.Value;
            _emailService = emailService;
            _logger = logger;
            _timezoneHelper = timezoneHelper;
        }

        /// <summary>
        /// Creates a workspace and its membership rows inside one transaction. A title that already
        /// exists in the organization yields 409. The workspace is inserted first so its key
        /// exists. A membership is added for the user's parent account when there is one, then for
        /// the user. Each new membership is selected only when its owner had no other live
        /// workspace in that organization. Any exception rolls everything back and is rethrown to
        /// the caller.
        /// </summary>
        public async Task<IActionResult> CreateWorkSpaceAsync(AddWorkSpaceDto workSpaceDto, int userid)
        {
            // Opened before the first read so that the three SaveChanges calls below commit or
            // roll back together. The conflict return happens before any save, so nothing has been
            // written at that point.
            var transaction = await dbContext.Database.BeginTransactionAsync();

            try
            {
                // An unknown id gives null here, and the later user.Id access then throws. The
                // catch turns that into a rollback and a rethrow.
                var user = await dbContext.Users.FindAsync(userid);

                // Matches the exact title within the same organization and does not filter on
                // IsDeleted, so a trashed workspace still reserves its name. Example: "Sales"
                // trashed in organization 5 makes a new "Sales" there return 409.
                var existingWorkspace = await dbContext.Workspaces
                    .Where(w => w.OrganizationId == workSpaceDto.OrganizationId && w.Title == workSpaceDto.Title)
                    .FirstOrDefaultAsync();
                if (existingWorkspace != null)
                {
                    return Conflict(new ErrorModel<string>($"Workspace with the name '{workSpaceDto.Title}' already exists in the server!"));

                }
                var workspace = new Workspace
                {
                    Title = workSpaceDto.Title,
                    Email = workSpaceDto.Email,
                    OrganizationId = workSpaceDto.OrganizationId,
                    IsDeleted = false,
                };
                dbContext.Workspaces.Add(workspace);
                // Saved on its own so that workspace.Id is populated before the membership rows
                // below reference it.
                await dbContext.SaveChangesAsync();

                // Read after the workspace insert but before the user's own membership row is
                // added, so the list holds only earlier live memberships in this organization. The
                // new workspace never counts toward them.
                var userWorkspaces = await dbContext.UserWorkspaces
                    .Include(x => x.Workspace)
                    .Where(uw => uw.UserId == user.Id && uw.Workspace.OrganizationId == workSpaceDto.OrganizationId && !uw.Workspace.IsDeleted)
                    .ToListAsync();



                // Admin Membership!
                var adminId = user.ParentId ?? user.Id;

                // Runs only for accounts that have a parent. It gives the parent a membership in
                // the workspace the child created, in addition to the child's own membership.
                if (adminId != user.Id)
                {
                    // Process For Admin: selected only if the admin has no other workspace there
                    var adminHasWorkspaces = await dbContext.UserWorkspaces
                        .AnyAsync(uw => uw.UserId == adminId && uw.Workspace.OrganizationId == workSpaceDto.OrganizationId && !uw.Workspace.IsDeleted);
                    var AdminWorkspace = new UserWorkspace
                    {
                        UserId = adminId,
                        WorkspaceId = workspace.Id,
                        IsSelected = !adminHasWorkspaces
                    };

                    dbContext.UserWorkspaces.Add(AdminWorkspace);
                    await dbContext.SaveChangesAsync();

                }

                // Process For Enduser
                var UserWorkspace = new UserWorkspace
                {
                    UserId = userid,
                    WorkspaceId = workspace.Id,
                    IsSelected = (userWorkspaces.Count > 0 ? false : true)
                };

                dbContext.UserWorkspaces.Add(UserWorkspace);
                await dbContext.SaveChangesAsync();

                // Commits the workspace and both membership rows together. Only after this line
                // are they visible outside the transaction.
                await transaction.CommitAsync();

                return Ok(new SuccessModel<string, Workspace>("Workspace created successfully.", workspace));
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// Checks a workspace-creation code against the value SendOtpEmailWorkSpaceCreation stored
        /// on the user. An unknown user and a wrong code both produce 404, with different messages.
        /// The stored code is left in place, so it keeps matching until a new code replaces it.
        /// </summary>
        public IActionResult WorkSpaceOtpVerification(int userid, string otp)
        {
            var user = dbContext.Users.SingleOrDefault(u => u.Id == userid);
            SuccessModel<string> response;

            if (user == null)
            {
                // If user is null, send a not found response and return
                SuccessModel<string> notFoundErrorResponse = new SuccessModel<string>("No user found with the provided id.");

                return NotFound(notFoundErrorResponse);
            }

            if (user.WorkSpaceCreationCode != otp)
            {
                // If the OTP doesn't match, send a not found response and return
                SuccessModel<string> errorResponse = new SuccessModel<string>("Invalid OTP, please provide a valid OTP");

                return NotFound(errorResponse);
            }

            // If the OTP matches, create a success response
            response = new SuccessModel<string>("Otp is verified successfully.");

            // Change the HTTP status code to 200 (OK)
            return Ok(response);
        }

        /// <summary>
        /// Applies the same user lookup and code comparison as WorkSpaceOtpVerification, but
        /// reports only true or false. Callers cannot tell an unknown user from a wrong code.
        /// </summary>
        public bool OtpVerification(int userid, string otp)
        {
            var user = dbContext.Users.SingleOrDefault(u => u.Id == userid);
            SuccessModel<string> response;

            if (user == null)
            {
                // If user is null, return false
                SuccessModel<string> notFoundErrorResponse = new SuccessModel<string>("No user found with the provided id.");

                return false;
            }

            if (user.WorkSpaceCreationCode != otp)
            {
                // If the OTP doesn't match, return false
                SuccessModel<string> errorResponse = new SuccessModel<string>("Invalid OTP, please provide a valid OTP");

                return false;
            }

            // If the OTP matches, create a success response
            response = new SuccessModel<string>("Otp is verified successfully.");

            return true;
        }

        /// <summary>
        /// Makes the given workspace the caller's selected one. It loads every membership of the
        /// caller in every organization, clears all their flags, then sets the flag on the target's
        /// row. Example: memberships for workspaces 3, 7 and 9 with 3 selected; a call with 7
        /// leaves only 7 selected. It returns 404 when the caller has no membership in that
        /// workspace.
        /// </summary>
        public async Task<ResponseType> WorkSpaceActiveorInactive(int workSpaceId)
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();

                // Get userworkspaces!
                var userWorkspaces = await dbContext.UserWorkspaces.Where(uw => uw.UserId == userId).ToListAsync();

                // Ensures the FirstOrDefault below finds a row, so the IsSelected assignment has a
                // row to set.
                if (userWorkspaces.Any(uw => uw.WorkspaceId == workSpaceId))
                {
                    // Update isSelected of userWorkspaces to false!
                    userWorkspaces.ForEach(uw => uw.IsSelected = false);

                    // Update provided workspace isSelected to true!
                    userWorkspaces.Where(uw => uw.WorkspaceId == workSpaceId).FirstOrDefault().IsSelected = true;

                    // Update userWorkspace!
                    dbContext.UserWorkspaces.UpdateRange(userWorkspaces);
                    // A single save writes every cleared flag and the new selection together.
                    await dbContext.SaveChangesAsync();

                    // Data is the membership row, not the workspace, so the response carries the
                    // ids and the IsSelected flag.
                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Workspace selected successfully.",
                        Data = userWorkspaces.Where(uw => uw.WorkspaceId == workSpaceId).FirstOrDefault()
                    };
                }

                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No workspace found."
                };
            }
            catch (Exception ex)
            {
                // Any exception, including a failed token read or save, becomes a 500 response
                // carrying the exception message.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Moves one workspace to trash after checking the deletion code. The workspace must be
        /// live and the caller must be a member, otherwise 404. A code different from
        /// workspaceDeletionOtp gives 400. Only IsDeleted and UpdatedAt change, so documents and
        /// memberships remain. The caller's selection is then rebuilt within their active
        /// organization.
        /// </summary>
        public async Task<IActionResult> SoftDeleteWorkSpaceAsync(string code, int id)
        {
            var userId = _jwtToken.ExtractUserId();

            var workspace = await dbContext.Workspaces.Where(x => x.Id == id && x.IsDeleted == false && x.UserWorkspaces.Any(uw => uw.UserId == userId)).FirstOrDefaultAsync();

            // Loaded separately, after the workspace lookup, because the code to compare is stored
            // on the user row, not on the workspace.
            var user = await dbContext.Users.FindAsync(userId);

            if (workspace == null)
            {
                return NotFound(new ErrorModel<string>(NotFoundMessage));
            }
            else
            {
                if (user.workspaceDeletionOtp != code)
                {
                    return BadRequest(new ErrorModel<string>("Provided OTP is invalid."));
                }
                else
                {
                    workspace.IsDeleted = true;
                    workspace.UpdatedAt = DateTime.UtcNow;
                    // This save and the reselection save below run without a transaction. If the
                    // second one fails, the workspace stays trashed.
                    await dbContext.SaveChangesAsync();

                    // The trashed workspace is unselected too.
                    var userWorkspaces = await dbContext.UserWorkspaces
                    .Include(x => x.Workspace)
                    .Where(uw => uw.UserId == user.Id && uw.Workspace.OrganizationId == user.ActiveOrganizationId)
                    .ToListAsync();

                    if (userWorkspaces.Any())
                    {
                        userWorkspaces.ForEach(uw => uw.IsSelected = false);
                        // Selects the first live membership in the order the database returns
                        // rows, which this query does not sort. When every membership in the
                        // organization is trashed, none stays selected.
                        userWorkspaces.FirstOrDefault(uw => !uw.Workspace.IsDeleted)?.IsSelected = true;
                        dbContext.UserWorkspaces.UpdateRange(userWorkspaces);
                        await dbContext.SaveChangesAsync();
                    }
                    return Ok(new ErrorModel<string>(DeleteMessage));
                }
            }

        }

        /// <summary>
        /// Trashes several workspaces in one transaction. Each id must name a live workspace the
        /// caller belongs to, and the code must match. The first failure rolls back every soft
        /// delete already made in this call. Example: ids [4, 9] where 9 is not found leaves 4
        /// untouched and returns 404. On success it clears the stored code, rebuilds the selection,
        /// commits, then emails the caller a summary.
        /// </summary>
        public async Task<ResponseType> SoftRemoveAllWorkspaces(List<int> workspaceIds, string confirmCode)
        {
            var transaction = await dbContext.Database.BeginTransactionAsync();

            try
            {
                var userId = _jwtToken.ExtractUserId();

                var user = await dbContext.Users.FirstOrDefaultAsync(u => u.Id == userId);
                var workspaceNames = new List<string>();

                // Delete provided workspaces!
                foreach (var workspaceId in workspaceIds)
                {
                    // Filters on !IsDeleted against the database inside the transaction. Passing
                    // the same id twice makes the second lookup fail, because the first pass
                    // already saved IsDeleted = true, so the whole call rolls back with 404.
                    var workspace = await dbContext.Workspaces.FirstOrDefaultAsync(w => w.Id == workspaceId && !w.IsDeleted && w.UserWorkspaces.Any(uw => uw.UserId == userId));

                    if (workspace == null)
                    {
                        await transaction.RollbackAsync();
                        return new ResponseType
                        {
                            StatusCode = 404,
                            Message = "No workspace found with the provided ID."
                        };
                    }

                    // Compared inside the loop after the lookup. With a wrong code and a missing
                    // first id, the caller therefore gets 404 rather than 400.
                    if (user.workspaceDeletionOtp != confirmCode)
                    {
                        await transaction.RollbackAsync();
                        return new ResponseType
                        {
                            StatusCode = 400,
                            Message = "Provided OTP is invalid."
                        };
                    }

                    // Titles are collected in the order of the ids given. They feed the email
                    // template and the single-workspace subject and message.
                    workspaceNames.Add(workspace.Title);

                    workspace.IsDeleted = true;
                    workspace.UpdatedAt = DateTime.UtcNow;
                    dbContext.Workspaces.Update(workspace);
                    await dbContext.SaveChangesAsync();
                }

                // Remove WorkspaceDeletionOtp!
                user.workspaceDeletionOtp = null;
                await dbContext.SaveChangesAsync();

                // Change the isSelected workspace of the user; the trashed ones are unselected too!
                var userWorkspaces = await dbContext.UserWorkspaces
                    .Include(x => x.Workspace)
                    .Where(uw => uw.UserId == user.Id && uw.Workspace.OrganizationId == user.ActiveOrganizationId)
                    .ToListAsync();

                // Clears every flag in the active organization, then selects the first membership
                // whose workspace is still live. No workspace is selected when all of them are
                // trashed.
                if (userWorkspaces.Count > 0)
                {
                    userWorkspaces.ForEach(wp => wp.IsSelected = false);
                    userWorkspaces.FirstOrDefault(wp => !wp.Workspace.IsDeleted)?.IsSelected = true;

                    dbContext.UserWorkspaces.UpdateRange(userWorkspaces);
                    await dbContext.SaveChangesAsync();
                }

                // Committed before the organization lookup, the logo copy and the email. A failure
                // in those steps reaches the catch after the deletions are already durable, and
                // the caller then receives 500 even though the workspaces are trashed.
                await transaction.CommitAsync();

                var organization = await dbContext.Organizations.FirstOrDefaultAsync(org => org.Id == user.ActiveOrganizationId);

                string orgName = organization?.Name ?? "";
                string orgLogo = organization?.Logo ?? "";

                if (!string.IsNullOrEmpty(orgLogo))
                {
                    // The logo path serves as both source and destination name, and the returned
                    // FilePath replaces the stored one for the email. A missing bucket setting is
                    // passed on as an empty string.
                    var CopyImageToPublicBucket = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgLogo, orgLogo, null);
                    orgLogo = CopyImageToPublicBucket.FilePath;
                }

                // Send Email to the user for successful workspace deletion!
                string emailBody = EmailTemplates.WorkspaceDeletedSuccess.getTempalte(workspaceNames, orgName, orgLogo);

                // The subject depends on how many ids were passed. Example: ids [12] for workspace
                // "Ops" produce the singular subject naming "Ops", while two or more ids produce
                // the plural subject.
                await _mailSender.SendEmail(user.Email, (workspaceIds.Count > 1 ? "Your workspaces have been deleted successfully." : $"Your workspace “{workspaceNames[0]}” has been deleted successfully."), emailBody);

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = (workspaceIds.Count > 1 ? "Workspaces deleted successfully." : $"Workspace “{workspaceNames[0]}” deleted successfully.")
                };
            }
            catch (Exception ex)
            {
                // After the commit there is nothing left to roll back.
                if (dbContext.Database.CurrentTransaction != null)
                    await transaction.RollbackAsync();
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Permanently deletes one workspace after the same membership and code checks as the soft
        /// delete. Overlays, files, assignees and activities tied to its documents are marked for
        /// removal, together with the caller's membership row and the workspace itself. All of this
        /// is written by one SaveChanges, without an explicit transaction.
        /// </summary>
        public async Task<IActionResult> DeleteWorkSpaceAsync(string code, int id)
        {
            var userId = _jwtToken.ExtractUserId();

            var workspace = await dbContext.Workspaces.Where(x => x.Id == id && x.IsDeleted == false && x.UserWorkspaces.Any(uw => uw.UserId == userId)).FirstOrDefaultAsync();

            var user = await dbContext.Users.FindAsync(userId);

            if (workspace == null)
            {
                return NotFound(new ErrorModel<string>(NotFoundMessage));
            }
            if (user.workspaceDeletionOtp != code)
            {
                return BadRequest(new ErrorModel<string>("Provided otp is invalid."));
            }

            // Delete the associations of the workspace documents!
            var docsOfWorkspaces = await dbContext.Documents.
                        Include(d => d.Activities)
                        .Include(d => d.Assignees)
                        .Include(d => d.Files)
                            .ThenInclude(f => f.Overlays)
                        .Where(d => d.WorkspaceId == workspace.Id)
                        .ToListAsync();


            if (docsOfWorkspaces.Count > 0)
            {
                foreach (var doc in docsOfWorkspaces)
                {
                    if (doc.Files.Count > 0)
                    {
                        foreach (var file in doc.Files)
                        {
                            if (file.Overlays.Count > 0)
                            {
                                dbContext.Overlays.RemoveRange(file.Overlays);
                            }

                            dbContext.Files.RemoveRange(doc.Files);
                        }
                    }

                    if (doc.Assignees.Count > 0)
                    {
                        dbContext.Assignees.RemoveRange(doc.Assignees);
                    }

                    if (doc.Activities.Count > 0)
                    {
                        dbContext.Activities.RemoveRange(doc.Activities);
                    }
                }
            }

            // Only the caller's own membership row is removed here.
            var userWorkspace = await dbContext.UserWorkspaces.FirstOrDefaultAsync(uw => uw.WorkspaceId == workspace.Id && uw.UserId == userId);
            if (userWorkspace is not null)
            {
                dbContext.UserWorkspaces.Remove(userWorkspace);
            }

            dbContext.Workspaces.Remove(workspace);
            // One save writes every removal marked above. EF Core orders the deletes by their
            // foreign-key dependencies within it.
            await dbContext.SaveChangesAsync();

            // Unlike the soft-delete methods, this query filters out trashed workspaces in the
            // database. The selection therefore moves only among live workspaces of the active
            // organization.
            var userWorkspaces = await dbContext.UserWorkspaces
                .Include(x => x.Workspace)
                .Where(uw => uw.UserId == user.Id && uw.Workspace.OrganizationId == user.ActiveOrganizationId && !uw.Workspace.IsDeleted)
                .ToListAsync();

            // Change current workspace to the first one!
            userWorkspaces.ForEach(uw => uw.IsSelected = false);
            if (userWorkspaces.Count > 0)
            {
                userWorkspaces.First().IsSelected = true;
            }
            // The rows are tracked, so changing their flags is enough for this save to write them
            // without UpdateRange.
            await dbContext.SaveChangesAsync();

            return Ok(new ErrorModel<string>(DeleteMessage));
        }

        /// <summary>
        /// Hard-deletes several workspaces inside one transaction. For each id it checks membership
        /// and the code, then removes each document's dependents from the leaves upward: overlays,
        /// assignees, files, activities, histories, attachments and settings. It then removes the
        /// documents, the caller's membership and the workspace. Any failure before commit rolls
        /// back all of it. Afterwards it clears the code, rebuilds the selection, commits and
        /// emails a summary.
        /// </summary>
        public async Task<ResponseType> RemoveAllWorkspaces(List<int> workspacesIDs, string ConfirmCode)
        {
            var transaction = await dbContext.Database.BeginTransactionAsync();

            try
            {
                var userId = _jwtToken.ExtractUserId();
                var user = await dbContext.Users.FirstOrDefaultAsync(u => u.Id == userId);
                var workspaceNames = new List<string>();

                foreach (var id in workspacesIDs)
                {
                    // No IsDeleted filter is applied, so workspaces already in trash can be purged
                    // through this method. A repeated id fails on its second pass because the
                    // first pass already removed the row, and the call rolls back with 404.
                    var workspace = await dbContext.Workspaces.FirstOrDefaultAsync(w => w.Id == id && w.UserWorkspaces.Any(uw => uw.UserId == userId));

                    if (workspace == null)
                    {
                        await transaction.RollbackAsync();
                        return new ResponseType
                        {
                            StatusCode = 404,
                            Message = "No workspace found with the provided id, please provide a valid id."
                        };
                    }

                    if (user.workspaceDeletionOtp != ConfirmCode)
                    {
                        await transaction.RollbackAsync();
                        return new ResponseType
                        {
                            StatusCode = 400,
                            Message = "Provided otp is invalid."
                        };
                    }

                    workspaceNames.Add(workspace.Title);

                    // Delete all its documents!
                    var docsOfWorkspaces = await dbContext.Documents.
                        Include(d => d.Activities)
                        .Include(d => d.Assignees)
                            .ThenInclude(a => a.Overlays)
                        .Include(d => d.Files)
                            .ThenInclude(f => f.Overlays)
                        .Include(d => d.documentHistories)
                        .Include(d => d.Attachments)
                        .Include(d => d.DocumentSetting)
                        .Where(d => d.WorkspaceId == workspace.Id)
                        .ToListAsync();

                    if (docsOfWorkspaces.Count > 0)
                    {
                        foreach (var doc in docsOfWorkspaces)
                        {
                            // Overlays are saved away before their assignees, and assignees before
                            // the document. Each save sends the child deletes to the database
                            // ahead of the parent's.
                            if (doc.Assignees.Any())
                            {
                                foreach (var assignee in doc.Assignees)
                                {
                                    if (assignee.Overlays.Any())
                                    {
                                        dbContext.Overlays.RemoveRange(assignee.Overlays);
                                        await dbContext.SaveChangesAsync();
                                    }
                                }
                                dbContext.Assignees.RemoveRange(doc.Assignees);
                                await dbContext.SaveChangesAsync();
                            }

                            // File overlays go before the files themselves, following the same
                            // child-before-parent order as the assignee block.
                            if (doc.Files.Any())
                            {
                                foreach (var file in doc.Files)
                                {
                                    if (file.Overlays.Any())
                                    {
                                        dbContext.Overlays.RemoveRange(file.Overlays);
                                        await dbContext.SaveChangesAsync();
                                    }
                                }

                                dbContext.Files.RemoveRange(doc.Files);
                                await dbContext.SaveChangesAsync();
                            }

                            if (doc.Activities.Any())
                            {
                                dbContext.Activities.RemoveRange(doc.Activities);
                                await dbContext.SaveChangesAsync();
                            }

                            if (doc.documentHistories.Any())
                            {
                                dbContext.DocumentHistories.RemoveRange(doc.documentHistories);
                                await dbContext.SaveChangesAsync();
                            }

                            if (doc.Attachments.Any())
                            {
                                dbContext.Attachments.RemoveRange(doc.Attachments);
                                await dbContext.SaveChangesAsync();
                            }

                            if (doc.DocumentSetting is not null)
                            {
                                dbContext.DocumentSettings.Remove(doc.DocumentSetting);
                                await dbContext.SaveChangesAsync();
                            }
                        }

                        // The documents are removed only after every dependent collection of each
                        // document has been deleted and saved.
                        dbContext.Documents.RemoveRange(docsOfWorkspaces);
                        await dbContext.SaveChangesAsync();
                    }

                    // The caller's membership row is deleted before the workspace row it points
                    // to.
                    var userWorkspace = await dbContext.UserWorkspaces.FirstOrDefaultAsync(uw => uw.WorkspaceId == workspace.Id && uw.UserId == userId);
                    if (userWorkspace is not null)
                    {
                        dbContext.UserWorkspaces.Remove(userWorkspace);
                        await dbContext.SaveChangesAsync();
                    }

                    dbContext.Workspaces.Remove(workspace);
                    await dbContext.SaveChangesAsync();
                }

                // Change the WorkspaceDeletionOtp of the user
                user.workspaceDeletionOtp = null;
                // Clears the code so it cannot be reused for another deletion, whether of this
                // kind or a soft delete.
                await dbContext.SaveChangesAsync();

                // Change the isSelected workspace of the user!
                var userWorkspaces = await dbContext.UserWorkspaces
                    .Include(x => x.Workspace)
                    .Where(uw => uw.UserId == user.Id && uw.Workspace.OrganizationId == user.ActiveOrganizationId && !uw.Workspace.IsDeleted)
                    .ToListAsync();

                if (userWorkspaces.Count > 0)
                {
                    userWorkspaces.ForEach(wp => wp.IsSelected = false);
                    userWorkspaces.First().IsSelected = true;

                    dbContext.UserWorkspaces.UpdateRange(userWorkspaces);
                }
                await dbContext.SaveChangesAsync();
                // The intermediate saves become permanent only here. The organization lookup, logo
                // copy and email after this point cannot undo them.
                await transaction.CommitAsync();

                var organization = await dbContext.Organizations.FirstOrDefaultAsync(query => query.Id == user.ActiveOrganizationId);

                // A missing organization yields an empty name and an empty logo, and the logo copy
                // is then skipped.
                string orgName = organization != null ? organization.Name : "";
                string orgLogo = organization?.Logo ?? "";
                if (!string.IsNullOrEmpty(orgLogo))
                {
                    var CopyImageToPublicBucket = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgLogo, orgLogo, null);
                    orgLogo = CopyImageToPublicBucket.FilePath;
                }

                // Send Email to the user for successful workspace deletion!
                string emailBody = EmailTemplates.WorkspaceDeletedSuccess.getTempalte(workspaceNames, orgName, orgLogo);

                // The subject is chosen the same way as in SoftRemoveAllWorkspaces: the plural
                // form for two or more ids, otherwise the first collected title.
                await _mailSender.SendEmail(user.Email, (workspacesIDs.Count > 1 ? "Your Workspaces has been deleted successfully." : $"Your Workspace “{workspaceNames[0]}” has been deleted successfully."), emailBody);

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = (workspacesIDs.Count > 1 ? "Workspaces deleted successfully." : $"Workspace “{workspaceNames[0]}” deleted successfully.")
                };
            }
            catch (Exception ex)
            {
                // After the commit there is nothing left to roll back.
                if (dbContext.Database.CurrentTransaction != null)
                    await transaction.RollbackAsync();
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }


        /// <summary>
        /// Lists every live workspace the caller belongs to, across all organizations, sorted by
        /// lowercased title. It returns 404 when there are none. Each entry keeps its UTC
        /// timestamps and adds localized strings. Members are reduced to id, names and email.
        /// </summary>
        public async Task<ActionResult<IEnumerable<Workspace>>> GetWorkSpaceAsync()
        {
            var userId = _jwtToken.ExtractUserId();
            var Wspace = await dbContext.Workspaces.Include(w => w.Users).Where(w => !w.IsDeleted && w.UserWorkspaces.Any(uw => uw.UserId == userId)).OrderBy(x => x.Title.ToLower()).ToListAsync();

            if (Wspace.Count == 0)
            {
                return NotFound(new ErrorModel<string>(NotFoundMessage));
            }

            // Fallbacks apply when the helper returns null. The date format goes through
            // ConvertToDotNetDateFormat, but the time format is used as a .NET format string as it
            // is. Example: "h:mm tt" renders 15:05 as "3:05 PM".
            var userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
            var userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
            var userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

            var Workspaces = Wspace.Select(w =>
            {
                // Convert UTC time to local time
                var localCreatedAt = _timezoneHelper.ConvertToLocalTime(w.CreatedAt, userTimezone);
                var localUpdatedAt = _timezoneHelper.ConvertToLocalTime(w.UpdatedAt, userTimezone);

                return new
                {
                    w.Id,
                    w.Title,
                    w.Email,
                    w.OrganizationId,
                    w.IsDeleted,
                    w.Status,
                    w.workspaceDeletionOtp,
                    Users = w.Users.Select(u => new { u.Id, u.FirstName, u.LastName, u.Email }),
                    // Original UTC timestamps
                    w.CreatedAt,
                    w.UpdatedAt,
                    // Localized date/time fields
                    LocalCreatedAt = localCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                    LocalCreatedDate = localCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                    LocalCreatedTime = localCreatedAt.ToString(userTimeFormat),
                    LocalUpdatedAt = localUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                    LocalUpdatedDate = localUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                    LocalUpdatedTime = localUpdatedAt.ToString(userTimeFormat)
                };
            }).ToList();

            return Ok(new SuccessModel<string, object>(SuccessMessage, Workspaces));
        }

        /// <summary>
        /// Returns one page of the caller's live workspaces in an organization, with optional
        /// filters and sorting. The page number is zero-based. Example: PageNo 2 and PageSize 10
        /// give start 20; with 45 matches, hasNext is 45 &gt; 30, which is true, and totalPages is
        /// ceil(4.5) = 5. An empty page, including any page past the end, returns 404.
        /// </summary>
        public async Task<object> GetWorkSpaceByOrganizationIdAsync(string id, OrganizationGetDto dto)
        {
            var start = dto.PageNo * dto.PageSize;

            var userid = _jwtToken.ExtractUserId();
            var query = dbContext.Workspaces
                .Include(o => o.Organization)
                .Include(uw => uw.UserWorkspaces)
                .ThenInclude(o => o.User)
                .Where(w => w.OrganizationId == int.Parse(id)
                    && w.IsDeleted == false && w.UserWorkspaces.Any(x => x.UserId == userid));


            // Each non-null filter narrows the query further, so all supplied filters must match.
            // The member and email filters lowercase both sides, while the title filter compares
            // text as it is stored.
            if (dto.workspaceName != null)
            {
                query = query.Where(w => w.Title.Contains(dto.workspaceName));
            }

            if (dto.member != null)
            {
                query = query.Where(w => w.Users.Any(u => (u.FirstName.ToLower().Contains(dto.member.ToLower()) || u.LastName.ToLower().Contains(dto.member.ToLower()))));
            }

            if (dto.email != null)
            {
                query = query.Where(w => w.Email.ToLower().Contains(dto.email.ToLower()));
            }


            // Only SortBy "name" sorts the query. Any other value with a non-None order leaves it
            // unsorted. Example: SortBy "email" with Desc applies neither this sort nor the
            // CreatedAt default below.
            if (!String.IsNullOrEmpty(dto.SortBy) && dto.Order != e_signature_dotnet.DTO.SortOrder.None)
            {
                bool isDescending = (dto.Order == e_signature_dotnet.DTO.SortOrder.Desc);

                switch (dto.SortBy)
                {

                    case "name":
                        query = isDescending
                            ? query.OrderByDescending(query => query.Title)
                            : query.OrderBy(query => query.Title);
                        break;

                    default:
                        // No sorting applied
                        break;
                }
            }
            else
            {
                query = query.OrderByDescending(query => query.CreatedAt);
            }

            // Counted on the filtered query before Skip and Take, so totalCount and totalPages
            // describe all matches, not just this page.
            var totalCount = query.Count();
            var hasNext = totalCount > start + dto.PageSize;
            var hasPrevious = dto.PageNo > 0;
            var pageNo = dto.PageNo;
            var totalPages = (int)Math.Ceiling((double)totalCount / dto.PageSize);
            var workspace = await query
                .Skip(start)
                .Take(dto.PageSize)
                .ToListAsync();

            var TempList = new List<GetWorkspacebyOrgDto>();
            foreach (var w in workspace)
            {
                GetWorkspacebyOrgDto temp = new GetWorkspacebyOrgDto
                {
                    WorkspaceId = w.Id,
                    WorkspaceName = w.Title,
                    OrganizationLogo = (w.Organization.Logo == null ? null : await _googleStorage.GenerateSignedUrl(w.Organization.Logo, 30)),
                    WorkspaceEmail = w.Email,
                    Selected = w.UserWorkspaces.Any(x => x.IsSelected && x.UserId == userid),
                    User = new()
                };

                foreach (var u in w.Users)
                {

                    workspacememberDto memberDto = new workspacememberDto();

                    memberDto.FirstName = u.FirstName;
                    memberDto.LastName = u.LastName;
                    memberDto.Email = u.Email;
                    memberDto.id = u.Id;
                    temp.User.Add(memberDto);
                }
                TempList.Add(temp);
            }
            object obj = new
            {
                hasPreviousPage = hasPrevious,
                hasNextPage = hasNext,
                totalCount,
                totalPages,
                currentPage = dto.PageNo,
                perPage = dto.PageSize,
                Data = TempList
            };
            // The paging metadata is built before this check but is returned only when the page
            // holds rows.
            if (TempList.Count > 0)
            {
                return Ok(obj);
            }
            else
            {
                return NotFound("Data not found");
            }
        }


        /// <summary>
        /// Looks up a workspace by id and IsDeleted alone, then returns its fields with the same
        /// localized date and time strings as GetWorkSpaceAsync.
        /// </summary>
        public async Task<ActionResult<Workspace>> GetWorkSpaceByIdAsync(int id)
        {
            var workspace = await dbContext.Workspaces.Where(x => x.Id == id && x.IsDeleted == false).FirstOrDefaultAsync();

            if (workspace is null)
            {
                return NotFound(new ErrorModel<string>(NotFoundMessage));
            }

            var userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
            var userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
            var userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

            // Convert UTC time to local time
            var localCreatedAt = _timezoneHelper.ConvertToLocalTime(workspace.CreatedAt, userTimezone);
            var localUpdatedAt = _timezoneHelper.ConvertToLocalTime(workspace.UpdatedAt, userTimezone);

            var workspaceResponse = new
            {
                workspace.Id,
                workspace.Title,
                workspace.Email,
                workspace.OrganizationId,
                workspace.IsDeleted,
                workspace.Status,
                workspace.workspaceDeletionOtp,
                // Original UTC timestamps
                workspace.CreatedAt,
                workspace.UpdatedAt,
                // Localized date/time fields
                LocalCreatedAt = localCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                LocalCreatedDate = localCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                LocalCreatedTime = localCreatedAt.ToString(userTimeFormat),
                LocalUpdatedAt = localUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                LocalUpdatedDate = localUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                LocalUpdatedTime = localUpdatedAt.ToString(userTimeFormat)
            };

            return Ok(workspaceResponse);
        }

        /// <summary>
        /// Overwrites the title and email of a live workspace. A concurrency exception during the
        /// save becomes 404 if the row no longer exists; otherwise it is rethrown.
        /// </summary>
        public async Task<ActionResult<Workspace>> UpdateWorkSpaceAsync(UpdateWorkspaces work)
        {
            try
            {
                var workspace = await dbContext.Workspaces.Where(x => x.Id == work.Id && x.IsDeleted == false).FirstOrDefaultAsync();

                if (workspace is null)
                {
                    return NotFound(new ErrorModel<string>(NotFoundMessage));
                }

                workspace.Title = work.Name;
                workspace.Email = work.Email;

                await dbContext.SaveChangesAsync();

            }
            catch (DbUpdateConcurrencyException)
            {
                // WorkspaceExists ignores IsDeleted, so a row that was trashed concurrently still
                // counts as existing and the exception is rethrown.
                if (!WorkspaceExists(work.Id))
                {
                    return NotFound(new ErrorModel<string>(NotFoundMessage));
                }
                else
                {
                    throw;
                }
            }

            return Ok(new ErrorModel<string>("Workspace updated successfully."));
        }

        /// <summary>
        /// Issues a workspace-deletion code to the user's own email address. The organization logo
        /// is first copied to the public bucket for the template. The code is stored only after the
        /// mail call returns, so a failed send leaves the earlier code in place. Each successful
        /// call replaces the previous code.
        /// </summary>
        public async Task<ResponseType> SendOTPEmail(int userId, string entityName, string orgName)
        {
            var user = dbContext.Users.FirstOrDefault(u => u.Id == userId);
            string? email = user?.Email;

            var otp = GenerateRandomOtp();

            // A missing user or active organization falls back to id 0. The organization lookup is
            // still run, and a null result leads to an empty logo.
            var activeOrganizationId = user?.ActiveOrganizationId ?? 0;
            var organization = dbContext.Organizations.FirstOrDefault(o => o.Id == activeOrganizationId);

            string emailLogo = organization?.Logo ?? "";
            if (!string.IsNullOrEmpty(emailLogo))
            {
                var CopyImageToPublicBucket = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", emailLogo, emailLogo, null);
                emailLogo = CopyImageToPublicBucket.FilePath;
            }

            await _emailService.SendOTPForWorkspaceDeletion(orgName, email, otp, entityName, emailLogo);
            user.workspaceDeletionOtp = otp;
            await dbContext.SaveChangesAsync();
            return new ResponseType
            {
                StatusCode = 200,
                Message = "Enter the OTP code sent to your email or ask your admin for the code to confirm workspace deletion.",
                Data = new
                {
                    IsActive = true
                }
            };
        }

        /// <summary>
        /// Works like SendOTPEmail, but mails the code to the supplied workspace address. The code
        /// is still stored on the user, so the delete methods compare it in the same way.
        /// </summary>
        public async Task<ResponseType> SendOTPWorkspaceEmail(string workspaceemail, int userId, string entityName, string orgName)
        {
            var user = dbContext.Users.FirstOrDefault(u => u.Id == userId);
            string? email = user?.Email;

            var otp = GenerateRandomOtp();

            var activeOrganizationId = user?.ActiveOrganizationId ?? 0;
            var organization = dbContext.Organizations.FirstOrDefault(o => o.Id == activeOrganizationId);

            string emailLogo = organization?.Logo ?? "";
            if (!string.IsNullOrEmpty(emailLogo))
            {
                var CopyImageToPublicBucket = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", emailLogo, emailLogo, null);
                emailLogo = CopyImageToPublicBucket.FilePath;
            }

            await _emailService.SendOTPForWorkspaceDeletion(orgName, workspaceemail, otp, entityName, emailLogo);
            user.workspaceDeletionOtp = otp;
            await dbContext.SaveChangesAsync();
            return new ResponseType
            {
                StatusCode = 200,
                Message = "Enter the OTP code sent to your email or ask your admin for the code to confirm workspace deletion.",
                Data = new
                {
                    IsActive = true
                }
            };
        }

        /// <summary>
        /// Issues a workspace-creation code. It returns silently when the user id is unknown. The
        /// code is mailed to the given address, not to the user's stored one, and then saved to
        /// WorkSpaceCreationCode, which the OTP verification methods read. The logo path is logged
        /// before and after the public-bucket copy.
        /// </summary>
        public async Task SendOtpEmailWorkSpaceCreation(string email, int userId)
        {
            var user = dbContext.Users.FirstOrDefault(u => u.Id == userId);
            if (user == null)
            {
                return;
            }
            var otp = GenerateRandomOtp();

            var organization = await dbContext.Organizations.FirstOrDefaultAsync(o => o.Id == user.ActiveOrganizationId);

            var orgLogo = organization?.Logo ?? "";
            _logger.LogInformation("SendOtpEmailWorkSpaceCreation: Organization Logo: " + orgLogo);
            if (!string.IsNullOrEmpty(orgLogo))
            {
                var CopyImageToPublicBucket = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgLogo, orgLogo, null);
                orgLogo = CopyImageToPublicBucket.FilePath;
                _logger.LogInformation("SendOtpEmailWorkSpaceCreation: Public bucket Organization Logo: " + orgLogo);
            }

            await _emailService.SendOTPCreationEmailAsync(organization?.Name ?? "", email, otp, orgLogo);
            user.WorkSpaceCreationCode = otp;
            await dbContext.SaveChangesAsync();
        }
        /// <summary>
        /// Builds six characters, each picked from the ten digits by
        /// RandomNumberGenerator.GetInt32(10), the cryptographic generator. The result is a string,
        /// so leading zeros survive; for example "042913" stays six characters long.
        /// </summary>
        private string GenerateRandomOtp()
        {
            string otp = new string(Enumerable.Repeat("0123456789", 6).Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
            return otp;
        }

        /// <summary>
        /// Returns 404 for an unknown user. Otherwise it sends a creation code to the given email
        /// through SendOtpEmailWorkSpaceCreation, which looks the user up again.
        /// </summary>
        public async Task<IActionResult> VerifyEmail(int Userid, string Email)
        {
            var user = dbContext.Users.FirstOrDefault(u => u.Id == Userid);
            if (user is null)
            {
                return NotFound(new ErrorModel<string>(NotFoundMessage));
            }
            else
            {
                await SendOtpEmailWorkSpaceCreation(Email, Userid);
                return Ok(new ErrorModel<string>("Enter the OTP code received to your group email to create the workspace."));
            }
        }

        /// <summary>
        /// Counts every row with the id, including trashed ones. Its only caller is the concurrency
        /// handler in UpdateWorkSpaceAsync.
        /// </summary>
        private bool WorkspaceExists(int id)
        {
            return dbContext.Workspaces.Any(o => o.Id == id);
        }

        /// <summary>
        /// Emails an invitation built from the link, the workspace id and title, the organization
        /// id, the address and the role. A missing workspace gives an empty title. It sends through
        /// the direct SMTP helper below rather than the injected mail services.
        /// </summary>
        public async Task<IActionResult> SendAddingInvitation(AssignRole AddToWorkspace, string resetPasswordUrl)
        {
            int organizationId = AddToWorkspace.organizationId;
            int workspace = AddToWorkspace.workspaceId;
            var Email = AddToWorkspace.Email;
            var role = AddToWorkspace.role;


            string? WorkspaceNameTemp = dbContext.Workspaces.FirstOrDefault(w => w.Id == workspace)?.Title ?? "";

            string emailTemplate = EmailTemplates.AddToWorkspaceTemplate.GetTemplate(resetPasswordUrl, workspace, WorkspaceNameTemp, organizationId, Email, role);
            await SendEmailAsync(Email, "Add to worspace", emailTemplate);
            return Ok(new ErrorModel<string>(InviteMessage));
        }
        /// <summary>
        /// Builds an HTML message from the EmailSettings section and sends it over SMTP with
        /// MailKit. The port must parse as an integer, or int.Parse throws before any connection is
        /// made. The login uses SmtpUsername and SmtpPassword.
        /// </summary>
        private async Task SendEmailAsync(string email, string subject, string message)
        {
            var smtpSettings = _configuration.GetSection("EmailSettings");
            var SmtpServer = _configuration["EmailSettings:SmtpServer"];
            var SmtpPort = int.Parse(_configuration["EmailSettings:SmtpPort"]);
            var Username = smtpSettings.GetValue<string>("Username");
            var Password = smtpSettings.GetValue<string>("Password");
            var SenderName = _configuration["EmailSettings:SenderName"];
            var SenderEmail = _configuration["EmailSettings:SenderEmail"];
            var SmtpUsername = _configuration["EmailSettings:SmtpUsername"];
            var SmtpPassword = _configuration["EmailSettings:SmtpPassword"];

            var emailMessage = new MimeKit.MimeMessage();
            emailMessage.From.Add(new MimeKit.MailboxAddress(SenderName, SenderEmail));
            emailMessage.To.Add(new MimeKit.MailboxAddress("", email));
            emailMessage.Subject = subject;
            emailMessage.Body = new MimeKit.TextPart("html") { Text = message };

            emailMessage.Importance = MimeKit.MessageImportance.High;
            emailMessage.Priority = MimeKit.MessagePriority.Urgent;

            // Send the email using MailKit
            using var client = new MailKit.Net.Smtp.SmtpClient();
            // The third argument requests SSL as soon as the connection opens, so the configured
            // port must accept an implicit TLS connection.
            client.Connect(SmtpServer, SmtpPort, true);
            client.Authenticate(SmtpUsername, SmtpPassword);
            client.Send(emailMessage);
            client.Disconnect(true);
        }


        /// <summary>
        /// Assigns an existing user, found by email, to a workspace and gives them a role. An
        /// unknown email gives 404 with UserNotFound, and a missing organization or workspace gives
        /// 404 with NotFoundMessage. The user is added to workspace.Users only when absent, but a
        /// new Role row is added on every call. Repeating the call for the same user therefore adds
        /// another role row each time.
        /// </summary>
        public async Task<IActionResult> AddToWorkspace(AssignRole AddToWorkspace)
        {
            string UserEmail = AddToWorkspace.Email;
            var user = dbContext.Users?.FirstOrDefault(u => u.Email == UserEmail);

            var organization = dbContext.Organizations.FirstOrDefault(u => u.Id == AddToWorkspace.organizationId);
            var workspace = dbContext.Workspaces.FirstOrDefault(u => u.Id == AddToWorkspace.workspaceId);

            if (user == null)
            {
                return NotFound(new ErrorModel<string>(UserNotFound));
            }

            if (organization == null || workspace == null)
            {
                return NotFound(new ErrorModel<string>(NotFoundMessage));
            }

            // Load the Users collection of the workspace explicitly
            dbContext.Entry(workspace).Collection(w => w.Users).Load();

            // Load the Roles collection of the user explicitly
            dbContext.Entry(user).Collection(u => u.Roles).Load();

            // Check if the user is already in the workspace's Users collection
            bool userExists = workspace.Users.Any(u => u.Id == user.Id);

            // Add the user only if the user doesn't exist
            if (!userExists)
            {
                workspace.Users.Add(user);
                dbContext.SaveChanges();
            }

            var role = new Role { UserId = user.Id, Name = AddToWorkspace.role };
            user.Roles.Add(role);
            dbContext.SaveChanges();

            return Ok(new
            {
                Message = UserAssignSuccessMessage,
                role = role.Name
            });
        }
        /// <summary>
        /// Returns the caller's live workspaces in one organization, optionally filtered by name,
        /// email or member. Members are sorted by first and then last name, and workspaces by name,
        /// all ignoring case. Each entry gets localized timestamps. The result is 404 when nothing
        /// matches and 500 with the exception message on failure.
        /// </summary>
        public async Task<ResponseType> GetAllOrganizationWorkspaces(GetByOrgId dto)
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();

                var query = dbContext.Workspaces
                    .Include(wp => wp.UserWorkspaces)
                    .ThenInclude(uw => uw.User)
                    .Where(wp => wp.OrganizationId == dto.OrgId && wp.IsDeleted == false && wp.UserWorkspaces.Any(uw => uw.UserId == userId))
                    .AsQueryable();

                // Apply search filtering if specified
                if (!string.IsNullOrWhiteSpace(dto.FilterBy) && !string.IsNullOrWhiteSpace(dto.Name))
                {
                    // The search text is trimmed, lowercased and wrapped in % wildcards, which
                    // turns each LIKE into a containment test. Example: "  Ops " becomes "%ops%".
                    // A % or _ typed by the user also acts as a LIKE wildcard.
                    var search = dto.Name.Trim().ToLower();

                    // An unrecognized FilterBy value matches no case, so the query is returned
                    // unfiltered.
                    switch (dto.FilterBy.ToLower())
                    {
                        case "name": // Filter by workspace name
                            query = query.Where(w => EF.Functions.Like(w.Title.ToLower(), $"%{search}%"));
                            break;
                        case "email": // Filter by email
                            query = query.Where(w => w.Email != null && EF.Functions.Like(w.Email.ToLower(), $"%{search}%"));
                            break;
                        case "member": // Filter by member name/email
                            // Matches the combined "first last" name or the email. Example: "jane
                            // d" matches FirstName "Jane" with LastName "Doe", because the name is
                            // compared as "jane doe".
                            query = query.Where(w => w.UserWorkspaces.Any(uw => uw.User != null &&
                                                                                (EF.Functions.Like(((uw.User.FirstName) + " " + (uw.User.LastName)).ToLower(), $"%{search}%") ||
                                                                                 EF.Functions.Like(uw.User.Email.ToLower(), $"%{search}%"))
                                                  ));
                            break;
                    }
                }

                // Fetch data after filtering
                var workspaces = await query.ToListAsync();

                // Sort members after filtering
                var TempList = new List<GetWorkspacebyOrgDto>();
                foreach (var workspace in workspaces)
                {
                    var temp = new GetWorkspacebyOrgDto
                    {
                        WorkspaceId = workspace.Id,
                        WorkspaceName = workspace.Title,
                        WorkspaceEmail = workspace.Email,
                        Selected = workspace.UserWorkspaces.Any(wp => wp.IsSelected && wp.UserId == userId),
                        User = new List<workspacememberDto>()
                    };

                    // Members come from the membership rows, with null users skipped. The order is
                    // set in memory and does not depend on the database.
                    var member = workspace.UserWorkspaces
                                            .Select(uw => uw.User)
                                            .Where(u => u != null)
                                            .OrderBy(u => u.FirstName.ToLower())
                                            .ThenBy(u => u.LastName.ToLower())
                                            .ToList();

                    foreach (var u in member)
                    {
                        var members = new workspacememberDto
                        {
                            FirstName = u.FirstName,
                            LastName = u.LastName,
                            Email = u.Email,
                            id = u.Id,
                        };
                        temp.User.Add(members);
                    }
                    TempList.Add(temp);
                }

                // Sort workspace after filtering
                TempList = TempList.OrderBy(x => x.WorkspaceName.ToLower()).ToList();

                var userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                var userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                var userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                // filteredData serves only as the emptiness test below. The Data returned is
                // workspacelist.
                var filteredData = workspaces.Select(w =>
                {
                    // Convert UTC time to local time
                    var localCreatedAt = _timezoneHelper.ConvertToLocalTime(w.CreatedAt, userTimezone);
                    var localUpdatedAt = _timezoneHelper.ConvertToLocalTime(w.UpdatedAt, userTimezone);

                    return new
                    {
                        w.Id,
                        w.Title,
                        w.Email,
                        // Localized date/time fields
                        CreatedAt = localCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                        LocalCreatedDate = localCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                        LocalCreatedTime = localCreatedAt.ToString(userTimeFormat),
                        UpdatedAt = localUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                        LocalUpdatedDate = localUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                        LocalUpdatedTime = localUpdatedAt.ToString(userTimeFormat)
                    };
                }).ToList();

                // Each sorted entry is matched back to its entity by id to read the timestamps.
                // TempList was built from workspaces, so every lookup finds its entity.
                var workspacelist = TempList.Select((temp, index) =>
                {
                    var workspace = workspaces.FirstOrDefault(w => w.Id == temp.WorkspaceId);
                    if (workspace != null)
                    {
                        // Convert UTC time to local time
                        var localCreatedAt = _timezoneHelper.ConvertToLocalTime(workspace.CreatedAt, userTimezone);
                        var localUpdatedAt = _timezoneHelper.ConvertToLocalTime(workspace.UpdatedAt, userTimezone);

                        return new
                        {
                            id = temp.WorkspaceId,
                            workspace = temp.WorkspaceName,
                            email = temp.WorkspaceEmail,
                            selected = temp.Selected,
                            user = temp.User,
                            // Localized date/time fields
                            CreatedAt = localCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                            LocalCreatedDate = localCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                            LocalCreatedTime = localCreatedAt.ToString(userTimeFormat),
                            UpdatedAt = localUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                            LocalUpdatedDate = localUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                            LocalUpdatedTime = localUpdatedAt.ToString(userTimeFormat)
                        };
                    }
                    return (object)temp; // Return the plain entry if the workspace is not found
                }).ToList();

                // Empty only when the filtered query returned no workspaces, in which case the
                // response is 404 with null Data.
                if (filteredData.Any())
                {
                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Success",
                        Data = workspacelist
                    };
                }

                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "Data not found",
                    Data = null
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }
        /// <summary>
        /// Lists the id and title of the caller's live workspaces in their active organization,
        /// sorted by lowercased title. It returns 409 when no active organization is set.
        /// </summary>
        public async Task<ResponseType> GetActiveOrganizationWorksapcesList()
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();

                var user = await dbContext.Users.FindAsync(userId);

                // An unknown user also lands here, because user?.ActiveOrganizationId is then
                // null. An id of 0 is treated the same as no active organization.
                if (user?.ActiveOrganizationId == null || user.ActiveOrganizationId == 0)
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "No active oranization found."
                    };
                }

                var workspaces = await dbContext.UserWorkspaces.Where(w => w.UserId == user.Id && w.Workspace.OrganizationId == user.ActiveOrganizationId && !w.Workspace.IsDeleted).Select(workspace => new
                {
                    Id = workspace.WorkspaceId,
                    Title = workspace.Workspace.Title
                }).OrderBy(x => x.Title.ToLower()).ToListAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Workspaces list found.",
                    Data = workspaces
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

    }

}
