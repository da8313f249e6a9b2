/*
 * Manages the members of a team: the set of users whose ParentId points at one parent account,
 * with the caller identified from the JWT through IJwtToken. Most methods first derive that parent
 * id as ParentId ?? Id of the caller and only touch users carrying it. Reads page and filter
 * members, build organization and workspace dropdown data with signed logo links, and list active
 * users. Writes invite a member, replace their workspace links, toggle their status and delete
 * members with their signatures. Create, Update and Delete run inside a database transaction, and
 * every public method turns exceptions into a ResponseType with status 500 instead of throwing.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.DTO;
using e_signature_dotnet.DTO.TeamDtos;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Services.Common;
using e_signature_dotnet.src.Utils.ConifgOptions;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.ObjectStorage;
using e_signature_dotnet.Utils.TokenClaims;
using Hangfire;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
namespace e_signature_dotnet.Repositories.TeamRepos
{
    public class TeamRepo : ITeamRepo
    {
        /// <summary>
        /// Source of the caller's user id for every method, and of the invitation tokens put in
        /// emailed links.
        /// </summary>
        private readonly IJwtToken _jwtToken;
        private readonly DatabaseContext _context;
        private readonly IMailSender _mailSender;
        private readonly IUploadFileService _uploadFileService;
        private readonly IObjectStorageService _objectStorageService;
        private readonly IConfiguration _configuration;
        private readonly IWebHostEnvironment _environment;
        private readonly IGoogleStorage _googleStorage;
        /// <summary>
        /// Cloud storage settings taken from the options once at construction; the bucket name is
        /// passed when organization logos are copied for invitation emails.
        /// </summary>
        private readonly GCSConfigOptions _options;
        private readonly ITimezoneHelper _timezoneHelper;
        /// <summary>
        /// Resolves the parent account id for Delete and GetUsersList; the other methods compute
        /// ParentId ?? Id inline from the caller's row.
        /// </summary>
        private readonly ExtractParentService _extractParent;
        /// <summary>
        /// All collaborators arrive by dependency injection and are stored as they are, except the
        /// GCS options, whose Value is read once here.
        /// </summary>
        public TeamRepo(IJwtToken jwtToken, DatabaseContext context, IMailSender mailSender, IObjectStorageService objectStorageService, IConfiguration configuration, IWebHostEnvironment environment, IGoogleStorage googleStorage, IOptions<GCSConfigOptions> options, ITimezoneHelper timezoneHelper, ExtractParentService extractParent)
        {
            _jwtToken = jwtToken;
            _context = context;
            _mailSender = mailSender;
            _objectStorageService = objectStorageService;
            _configuration = configuration;
            _environment = environment;
            _googleStorage = googleStorage;
            _options = options.Value;
            _timezoneHelper = timezoneHelper;
            _extractParent = extractParent;
        }

        /// <summary>
        /// Returns one page of the caller's team members after an optional text filter, role and
        /// workspace id filters and sorting, with creation times rendered in the caller's timezone
        /// and formats. Counting and paging both run in the database on the same projected query;
        /// only the date formatting happens in memory on the fetched page.
        /// </summary>
        public async Task<ResponseType> GetAll(ViewManagementUserDto dto)
        {
            try
            {
                int userId = _jwtToken.ExtractUserId();

                var userObj = await _context.Users
                    .FindAsync(userId);

                // A top-level account has no ParentId, so its own Id becomes the team key. If the
                // token's user is not in the database, userObj is null here and the exception ends
                // in the 500 response below.
                int parentId = userObj.ParentId ?? userObj.Id;

                // Excludes the caller; the Role and workspace navigations are used by the filters
                // and the projection below.
                IQueryable<User> userQuery = _context.Users
                    .Include(u => u.Role)
                    .Include(u => u.UserWorkspaces)
                        .ThenInclude(uw => uw.Workspace)
                    .Where(u => u.ParentId == parentId && u.Id != userId);

                // The text filter needs both a column name in FilterBy and a value in Name; an
                // unknown FilterBy value adds no condition.
                if (!string.IsNullOrWhiteSpace(dto.FilterBy) && !string.IsNullOrWhiteSpace(dto.Name))
                {
                    // Trimmed and lower-cased once, so each Contains comparison below is
                    // case-insensitive on both sides.
                    var search = dto.Name.Trim().ToLower();
                    switch (dto.FilterBy.ToLower())
                    {
                        case "name":
                            // Matching the concatenated full name lets a search such as "ann lee"
                            // find FirstName "Ann" with LastName "Lee", which neither column
                            // contains on its own.
                            userQuery = userQuery.Where(u => u.FirstName.ToLower().Contains(search) || u.LastName.ToLower().Contains(search) || (u.FirstName + " " + u.LastName).ToLower().Contains(search));
                            break;

                        case "email":
                            userQuery = userQuery.Where(u => u.Email.ToLower().Contains(search));
                            break;

                        case "role":
                            userQuery = userQuery.Where(u => u.Role != null && u.Role.Name.ToLower().Contains(search));
                            break;

                        case "workspace":
                            // A member matches if any one of their workspaces has a title
                            // containing the text.
                            userQuery = userQuery.Where(u => u.UserWorkspaces.Any(uw => uw.Workspace.Title.ToLower().Contains(search)));
                            break;

                        case "invitationstatus":
                            // Parsed from the untrimmed Name, ignoring case; a value that names no
                            // status adds no filter, so all members stay in the result rather than
                            // none.
                            if (Enum.TryParse<InvitationStatusEnum>(dto.Name, true, out var statusParsed))
                            {
                                userQuery = userQuery.Where(u => u.InvitationStatus == statusParsed);
                            }
                            break;

                        case "createdat":
                            // Culture-dependent parse; only the calendar day is compared, against
                            // CreatedAt as stored and not converted to the caller's timezone.
                            if (DateTime.TryParse(dto.Name, out var parsedDate))
                            {
                                userQuery = userQuery.Where(u => u.CreatedAt.Date == parsedDate.Date);
                            }
                            break;
                    }
                }

                if (!string.IsNullOrEmpty(dto.Roles))
                {
                    // Comma-separated ids such as "2,5" become [2, 5]; a non-numeric entry makes
                    // int.Parse throw, which ends in a 500. Members without a role drop out once
                    // this filter is active.
                    var roleList = dto.Roles.Split(",").Select(int.Parse).ToList();
                    userQuery = userQuery.Where(u => u.RoleId != null && roleList.Contains(u.RoleId.Value));
                }

                if (!string.IsNullOrEmpty(dto.Workspaces))
                {
                    // Same format as Roles; a member is kept when linked to at least one of the
                    // listed workspaces.
                    var wsIds = dto.Workspaces.Split(",").Select(int.Parse).ToList();
                    userQuery = userQuery.Where(u => u.UserWorkspaces.Any(uw => wsIds.Contains(uw.WorkspaceId)));
                }

                // Sorting needs both a SortBy field and an order other than None; otherwise the
                // else branch orders by first name, then last name.
                if (!string.IsNullOrEmpty(dto.SortBy) && dto.Order != SortOrder.None)
                {
                    var isDesc = dto.Order == SortOrder.Desc;

                    // Only name, email and role are sortable, and name sorts by FirstName alone;
                    // any other SortBy leaves the query without an ordering before paging.
                    userQuery = dto.SortBy.ToLower() switch
                    {
                        "name" => isDesc ? userQuery.OrderByDescending(x => x.FirstName) : userQuery.OrderBy(x => x.FirstName),
                        "email" => isDesc ? userQuery.OrderByDescending(x => x.Email) : userQuery.OrderBy(x => x.Email),
                        "role" => isDesc ? userQuery.OrderByDescending(x => x.Role.Name) : userQuery.OrderBy(x => x.Role.Name),
                        _ => userQuery
                    };
                }
                else
                {
                    userQuery = userQuery.OrderBy(u => u.FirstName).ThenBy(u => u.LastName);
                }

                // Fallbacks for a caller with no stored preference. The date format uses a token
                // style that ConvertToDotNetDateFormat translates below, while the time format is
                // used directly as a .NET pattern.
                string userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                string userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                string userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                // Projecting before counting means the count and the page come from the same
                // filters without loading whole entities.
                var query = userQuery.Select(u => new
                {
                    u.Id,
                    u.FirstName,
                    u.LastName,
                    u.Email,
                    u.InvitationStatus,
                    u.CreatedAt,
                    u.IsActive,
                    Role = u.Role != null ? new { u.Role.Id, u.Role.Name } : null,
                    Workspaces = u.UserWorkspaces.Select(uw => new { id = uw.Workspace.Id, title = uw.Workspace.Title }).ToList()
                });

                int totalCount = await query.CountAsync();
                // PageSize must be positive. Example: 45 matching members with PageSize 10 gives
                // ceiling(4.5) = 5 pages.
                int totalPages = (int)Math.Ceiling((double)totalCount / dto.PageSize);

                // PageNo is zero-based: page 2 with size 10 skips 20 rows and takes the next 10.
                var data = await query
                    .Skip(dto.PageNo * dto.PageSize)
                    .Take(dto.PageSize)
                    .ToListAsync();

                // The timezone helper is plain C#, so conversion and formatting run on the already
                // fetched page, not inside the query.
                var convertedData = data.Select(u =>
                {
                    // The raw CreatedAt stays in the result next to three strings built from the
                    // converted value: date and time together, date only, and time only.
                    DateTime createdAtUserTimezone = _timezoneHelper.ConvertToLocalTime(u.CreatedAt, userTimezone);

                    return new
                    {
                        u.Id,
                        u.FirstName,
                        u.LastName,
                        u.Email,
                        u.InvitationStatus,
                        u.CreatedAt,
                        u.IsActive,
                        u.Role,
                        u.Workspaces,
                        CreatedAtFormatted = createdAtUserTimezone.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                        CreatedAtDate = createdAtUserTimezone.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                        CreatedAtTime = createdAtUserTimezone.ToString(userTimeFormat)
                    };
                }).ToList();

                // An empty page yields 404, including a PageNo past the last page when members do
                // exist.
                if (!convertedData.Any())
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No members found.",
                    };
                }

                // hasNext compares the total with the end of the current page: with 45 members,
                // PageNo 3 and size 10 the page ends at 40 and 45 > 40 is true; at PageNo 4 it
                // ends at 50 and is false.
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Members retrieved successfully.",
                    Data = new
                    {
                        hasNext = totalCount > ((dto.PageNo * dto.PageSize) + dto.PageSize),
                        hasPrev = dto.PageNo > 0,
                        currentPage = dto.PageNo,
                        totalCount,
                        totalPages,
                        data = convertedData
                    }
                };
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed id list or a missing caller row, is reported
                // as 500 with the exception message.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }

        }

        /// <summary>
        /// Builds dropdown data: each organization that has workspaces visible to the caller, with
        /// a signed logo link, its visible workspaces with member counts, and an organization
        /// total. Which workspaces are visible depends on whether the caller is the top-level
        /// account or a member.
        /// </summary>
        public async Task<ResponseType> GetDDLData()
        {
            try
            {
                int userId = _jwtToken.ExtractUserId();

                var userObj = await _context.Users
                    .FindAsync(userId);

                if (userObj != null)
                {
                    int? parentId = userObj.ParentId ?? userObj.Id;
                    // A caller with no ParentId, or whose ParentId is their own Id, is treated as
                    // the account owner and sees workspaces linked to the parent id; anyone else
                    // takes the else branch and sees only workspaces linked to themselves.
                    if (userObj.ParentId == userObj.Id || userObj.ParentId is null)
                    {
                        // The organization and its workspace list are filtered by the same link
                        // condition, so an organization appears only with at least one qualifying
                        // workspace. The ordering by lower-cased name is applied in memory, after
                        // ToList.
                        var orgDatas = _context.Organizations
                        .Where(org =>
                            org.Workspaces.Any(w => w.UserWorkspaces.Any(uw => uw.UserId == parentId))
                        )
                        .Select(org => new
                        {
                            organizationId = org.Id,
                            Name = org.Name,
                            Logo = org.Logo,
                            Workspaces = org.Workspaces
                                .Where(w => w.UserWorkspaces.Any(uw => uw.UserId == parentId))
                                .Select(ow => new
                                {
                                    workspaceId = ow.Id,
                                    Name = ow.Title,
                                    WorkspaceMembersCount = ow.Users != null ? ow.Users.Count() : 0
                                })
                        })
                        .ToList()
                        .OrderBy(w => w.Name.ToLower());

                        // Logo paths are turned into signed URLs one organization at a time,
                        // awaiting each call in turn.
                        List<OrgDllDataDto> sendData = new();
                        foreach (var org in orgDatas)
                        {
                            OrgDllDataDto data = new OrgDllDataDto();
                            data.organizationId = org.organizationId;
                            data.Name = org.Name;
                            data.Logo = org.Logo != null ? await _googleStorage.GenerateSignedUrl(org.Logo) : null;
                            // The organization total is the sum of the workspace counts, so a user
                            // linked to two of its workspaces is counted in both: counts 3 and 4
                            // give 7.
                            data.OrgMembersCount = org.Workspaces != null ?
                                org.Workspaces.Sum(w => w.WorkspaceMembersCount) : 0;
                            // In this branch workspaces are sorted by name with the default string
                            // comparison, while the organizations were sorted on lower-cased
                            // names.
                            data.Workspaces = org.Workspaces.Select(ow => new OrgDllWorkspaceDto
                                {
                                    workspaceId = ow.workspaceId,
                                    Name = ow.Name,
                                    WorkspaceMembersCount = ow.WorkspaceMembersCount
                                }).OrderBy(c => c.Name).ToList();

                            sendData.Add(data);
                        }
                        // Count() walks the already materialized list again; with no organizations
                        // the caller gets 404.
                        if (orgDatas.Count() > 0)
                        {
                            return new ResponseType
                            {
                                StatusCode = 200,
                                Message = "DDL Data found.",
                                Data = sendData
                            };
                        }
                        else
                        {
                            return new ResponseType
                            {
                                StatusCode = 404,
                                Message = "Data not found.",
                            };
                        }
                    }
                    else
                    {
                        // Same shape as the owner branch, but keyed on the caller's own workspace
                        // links and left unsorted at both levels.
                        var orgDatas = _context.Organizations
                        .Where(org => org.Workspaces.Any(w => w.UserWorkspaces.Any(uw => uw.UserId == userId)))
                        .Select(org => new
                        {
                            organizationId = org.Id,
                            Name = org.Name,
                            Logo = org.Logo,
                            Workspaces = org.Workspaces
                                .Where(w => w.UserWorkspaces.Any(uw => uw.UserId == userId))
                                .Select(ow => new
                                {
                                    workspaceId = ow.Id,
                                    Name = ow.Title,
                                    WorkspaceMembersCount = ow.Users != null ? ow.Users.Count() : 0
                                }).ToList()
                        })
                        .ToList();

                        List<OrgDllDataDto> sendData = new();
                        foreach (var org in orgDatas)
                        {
                            OrgDllDataDto data = new OrgDllDataDto();
                            data.organizationId = org.organizationId;
                            data.Name = org.Name;
                            data.Logo = org.Logo != null ? await _googleStorage.GenerateSignedUrl(org.Logo) : null;
                            data.OrgMembersCount = org.Workspaces != null ?
                                org.Workspaces.Sum(w => w.WorkspaceMembersCount) : 0;
                            data.Workspaces = org.Workspaces.Select(ow => new OrgDllWorkspaceDto
                                {
                                    workspaceId = ow.workspaceId,
                                    Name = ow.Name,
                                    WorkspaceMembersCount = ow.WorkspaceMembersCount
                                }).ToList();

                            sendData.Add(data);
                        }
                        if (orgDatas.Count() > 0)
                        {
                            return new ResponseType
                            {
                                StatusCode = 200,
                                Message = "DDL Data found.",
                                Data = sendData
                            };
                        }
                        else
                        {
                            return new ResponseType
                            {
                                StatusCode = 404,
                                Message = "Data not found.",
                            };
                        }
                    }
                }
                else
                {
                    // Reached when the token names a user id with no row.
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "User not found.",
                    };
                }
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }
        }

        /// <summary>
        /// Returns one member's id, name, email, role and workspace ids, but only if that member
        /// belongs to the caller's team; an id from another team looks the same as a missing id and
        /// gives 404.
        /// </summary>
        public async Task<ResponseType> GetOne(int id)
        {
            try
            {
                int userId = _jwtToken.ExtractUserId();

                var userObj = await _context.Users
                    .FindAsync(userId);
                int? parentId = userObj.ParentId ?? userObj.Id;

                // A top-level caller does not match their own id here, because their ParentId is
                // null rather than their own Id. The Select decides what is loaded, so the role
                // and workspace ids come from the projection itself.
                var userData = await _context.Users
                    .Include(u => u.UserWorkspaces)
                    .Include(u => u.Role)
                    .Where(u => u.Id == id && u.ParentId == parentId)
                    .Select(u => new
                    {
                        u.Id,
                        u.FirstName,
                        u.LastName,
                        u.Email,
                        Role =u.Role != null ? new { u.Role.Id, u.Role.Name} : null,
                        UserWorkspaces = u.UserWorkspaces.Select(uw => uw.WorkspaceId).ToArray()
                    })
                    .FirstOrDefaultAsync();

                if (userData == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such member found with the provided id.",
                    };
                }
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Member retrieved successfully.",
                    Data = userData
                };
            }
            catch (Exception e)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = e.Message,
                };
            }
        }

        /// <summary>
        /// Sends a fresh invitation email with a new token link to a member of the caller's team
        /// who has not accepted yet.
        /// </summary>
        public async Task<ResponseType> ResendEmail(int Id)
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();

                var currentUser = await _context.Users
                .Include(query => query.Role)
                .FirstOrDefaultAsync(query => query.Id == userId);


                // currentUser is loaded with its Role, but only its ParentId, names and
                // ActiveOrganizationId are used below.
                int parentId = currentUser.ParentId ?? currentUser.Id;

                var q = await _context.Users
                .Include(query => query.UserRole)
                    .Include(query => query.Role)
                    .Where(u => u.Id == Id && u.ParentId == parentId).FirstOrDefaultAsync();

                User? user = q;

                if (user == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "User not found",
                    };
                }
                // Only Accepted is refused with 409; every other status proceeds to a resend.
                if (user.InvitationStatus == InvitationStatusEnum.Accepted) {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "You can resend email to a user with pending status.",
                    };
                }
                // A new token is generated on each call and placed in the accept-invitation link
                // under the configured front-end base URL.
                var token = _jwtToken.GenerateToken(user);

                var frontendUrlConfig = _configuration["FrontEndURL:URL"];

                string url = $"{frontendUrlConfig}/auth/accept-invitation?token={token}";

                // The organization named in the email is the sender's active one, not looked up
                // from the member's workspaces; if none is found the name is empty.
                var orgDetails = await _context.Organizations
                .FindAsync(currentUser.ActiveOrganizationId);
                var org = orgDetails;
                var orgName = org?.Name ?? "";
                var sender = currentUser.FirstName + " " + currentUser.LastName;

                // Titles of all the member's workspaces go into the email, with an empty string
                // for a link whose workspace is missing.
                List<UserWorkspace> workspace = await _context.UserWorkspaces
                .Include(query => query.Workspace)
                .Where(w => w.UserId == user.Id).ToListAsync();

                List<string> departments = new();
                if (workspace.Count > 0)
                {
                    foreach (var ids in workspace)
                    {
                        departments.Add(ids?.Workspace?.Title??"");
                    }
                }


                var role = user?.Role?.Name ?? "";
                string? orgLogo = org?.Logo ?? "";

                // A stored logo is copied to the public bucket under the same object path, and the
                // copy's FilePath replaces the private path in the email; with no logo, an empty
                // string goes to the template.
                if (!string.IsNullOrEmpty(orgLogo))
                {
                    var t = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgLogo, orgLogo);
                    orgLogo = t.FilePath;
                }
                var emailTempalte = GetEmailTemplate(orgName, sender, departments, role, url, orgLogo);


                // The email goes to the member's current address; a send failure is caught and
                // returned as 500.
                await _mailSender.SendEmail(user.Email, "You are Requested to Join EzSignDocu", emailTempalte);
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Email sent successfully.",
                };
            }
            catch (Exception e)
            {
                return new ResponseType
                {
                    StatusCode =500,
                    Message = e.Message,
                };
            }
        }

        /// <summary>
        /// Invites a new member: checks the email, role, staff user role and workspace access,
        /// inserts a pending user under the caller's parent, links the chosen workspaces and sends
        /// an invitation email. All of it runs in one transaction that commits only after the email
        /// has been sent, so a failed send also undoes the new user and links.
        /// </summary>
        public async Task<ResponseType> Create(CreateTeamDto createTeamDto)
        {
            using var transaction = await _context.Database.BeginTransactionAsync();

            try
            {
                // The email must be unused across all users, not just this team. No writes have
                // happened yet, so returning here leaves nothing to undo.
                var user = await _context.Users
                       .FirstOrDefaultAsync(user => user.Email == createTeamDto.Email);

                if (user != null)
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "This email is already in use. Please try again with new email.",
                    };
                }

                // RoleId goes through Convert.ToInt32 here and again when the user is built; a
                // missing role aborts with 404.
                var role = await _context.Roles
                    .FindAsync(Convert.ToInt32(createTeamDto.RoleId));

                if (role == null)
                {
                    await transaction.RollbackAsync();
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such role found with the provided id.",
                    };
                }

                // Every invited member gets the user role named "User Staff"; if that row is
                // missing the invitation is aborted.
                var userRole = await _context.UserRole.Where(r => r.Name == "User Staff").FirstOrDefaultAsync();

                if (userRole == null)
                {
                    await transaction.RollbackAsync();
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No role found while creating the user, please contact your admin.",
                    };

                }
                var userId = _jwtToken.ExtractUserId();

                var userObj = await _context.Users
                    .FindAsync(userId);
                int parentId = userObj.ParentId ?? userObj.Id;

                // Every requested workspace id must be linked to the caller or the parent account.
                // An empty list passes, since zero accessible out of zero requested counts as
                // equal.
                if (!await AreWorkspacesAccessible(createTeamDto.WorkspacesIDs, userId, parentId))
                {
                    await transaction.RollbackAsync();
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such workspace found with the provided id.",
                    };
                }

                // The first requested workspace decides the new member's ActiveOrganizationId.
                var workspace = await _context.Workspaces
                 .FirstOrDefaultAsync(w => w.Id == createTeamDto.WorkspacesIDs.FirstOrDefault());

                user = new User()
                {
                    Email = createTeamDto.Email,
                    FirstName = createTeamDto.FirstName,
                    LastName = createTeamDto.LastName,
                    InvitationStatus = InvitationStatusEnum.Pending,
                    ParentId = parentId,
                    RoleId = Convert.ToInt32(createTeamDto.RoleId),
                    UserRoleId = userRole.Id,
                    ActiveOrganizationId = workspace.OrganizationId
                };

                _context.Users.Add(user);

                // This save gives the new row its Id, which the token, the 2FA update and the
                // workspace links below depend on.
                await _context.SaveChangesAsync();


                var parentUser = await _context.Users.FindAsync(parentId);
                // A member inherits two-factor authentication from the parent account when it is
                // enabled there; otherwise the value from the new User object stays.
                if (parentUser != null && parentUser.Is2FaEnabled)
                {
                    user.Is2FaEnabled = true;
                    _context.Users.Update(user);
                    await _context.SaveChangesAsync();
                }

                if (createTeamDto.Email != null)
                {
                    // Reloaded with Role so the role name shown in the email comes from the stored
                    // row.
                    var cUser = await _context.Users
                        .Include(u => u.UserRole)
                        .Include(query => query.Role)
                        .FirstOrDefaultAsync(x => x.Id == user.Id);

                    var token = _jwtToken.GenerateToken(user);

                    var frontendUrlConfig = _configuration["FrontEndURL:URL"];

                    string url = $"{frontendUrlConfig}/auth/accept-invitation?token={token}";

                    // The organization named in the email is the inviter's active one, which can
                    // differ from the organization of the first workspace.
                    var orgDetails = await _context.Organizations
                        .FindAsync(userObj.ActiveOrganizationId);
                    var org = orgDetails;
                    var orgName = org?.Name ?? "";
                    var sender = userObj.FirstName + " " + userObj.LastName;

                    // Flag so only the first id in request order gets IsSelected = true; the later
                    // links keep the default.
                    bool hasSetSelected = true;

                    //Create user workspace
                    foreach (int ids in createTeamDto.WorkspacesIDs)
                    {
                        UserWorkspace dto = new UserWorkspace();
                        if (hasSetSelected)
                        {
                            dto = new UserWorkspace()
                            {
                                UserId = user.Id,
                                WorkspaceId = ids,
                                IsSelected = true
                            };
                            hasSetSelected = false;
                        }
                        else
                        {
                            dto = new UserWorkspace()
                            {
                                UserId = user.Id,
                                WorkspaceId = ids,
                            };
                        }
                        _context.UserWorkspaces.Add(dto);
                    }
                    // One save for all links, so the titles read back next include every workspace
                    // just added.
                    await _context.SaveChangesAsync();

                    List<UserWorkspace> workspaceList = await _context.UserWorkspaces
                      .Include(query => query.Workspace)
                      .Where(w => w.UserId == user.Id).ToListAsync();

                    List<string> departments = new();
                    if (workspaceList.Count > 0)
                    {
                        foreach (var ids in workspaceList)
                        {
                            departments.Add(ids?.Workspace?.Title ?? "");
                        }
                    }

                    var role1 = cUser?.Role?.Name ?? "";
                    string? orgLogo = org?.Logo ?? "";

                    // As in ResendEmail, the logo is copied to the public bucket under the same
                    // path and the copy's path goes into the email.
                    if (!string.IsNullOrEmpty(orgLogo))
                    {
                        var t = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgLogo, orgLogo);
                        orgLogo = t.FilePath;
                    }
                    var emailTempalte = GetEmailTemplate(orgName, sender, departments, role1, url, orgLogo);

                    // Sent before CommitAsync; if sending throws, the catch rolls back the user
                    // and workspace inserts.
                    await _mailSender.SendEmail(createTeamDto.Email, "You are Requested to Join EzSignDocu", emailTempalte);
                }
                await transaction.CommitAsync();
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Member added successfully.",
                };
            }
            catch (Exception ex)
            {
                // The rollback covers every save made above, including the 2FA update and the
                // workspace links.
                await transaction.RollbackAsync();
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }

        }

        /// <summary>
        /// Replaces a team member's email, role, names and full set of workspace links in one
        /// transaction; the role, the "User Staff" row, workspace access and team membership are
        /// all checked before any write.
        /// </summary>
        public async Task<ResponseType> Update(UpdateTeamDto updateTeamDto, int id)
        {
            using var transaction = _context.Database.BeginTransaction();    // To start the sql server transaction

            try
            {
                int userId = _jwtToken.ExtractUserId();

                var role = await _context.Roles
                    .FindAsync(updateTeamDto.RoleId);

                if (role == null)
                {
                    await transaction.RollbackAsync();
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such role found with the provided id.",
                    };
                }

                var userRole = await _context.UserRole.Where(r => r.Name == "User Staff").FirstOrDefaultAsync();

                if (userRole == null)
                {
                    await transaction.RollbackAsync();
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No role found while creating the user, please contact your admin.",
                    };

                }

                var userObj = await _context.Users
                    .FindAsync(userId);
                int parentId = userObj.ParentId ?? userObj.Id;

                // Same rule as in Create: each distinct workspace id must be linked to the caller
                // or the parent; an empty list passes.
                if (!await AreWorkspacesAccessible(updateTeamDto.WorkspacesIDs, userId, parentId))
                {
                    await transaction.RollbackAsync();
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such workspace found with the provided id.",
                    };
                }

                // The member is matched by id and team, so an id from another team gives 404.
                var user =  await _context.Users
                .Where(u => u.Id == id && u.ParentId == parentId)
                .FirstOrDefaultAsync();

                if (user == null)
                {
                    await transaction.RollbackAsync();
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such user found with the provided id",
                    };
                }

                user.Email = updateTeamDto.Email;
                user.RoleId = updateTeamDto.RoleId;
                user.FirstName = updateTeamDto.FirstName;
                user.LastName = updateTeamDto.LastName;

                _context.Users.Update(user);

                await _context.SaveChangesAsync();
                // Existing links are deleted and saved before the new ones are added, so the
                // member ends with exactly the requested set. An empty list removes every link and
                // adds none; First() is only evaluated inside the loop, so it never runs on an
                // empty list.
                List<UserWorkspace> userWorkspaces =  await _context.UserWorkspaces
                .Where(uw => uw.UserId == user.Id)
                .ToListAsync();
                _context.UserWorkspaces.RemoveRange(userWorkspaces);
                await _context.SaveChangesAsync();
                foreach (var workspaceId in updateTeamDto.WorkspacesIDs)
                {
                    // The first workspace becomes the member's selected one, as on invitation.
                    var newUw = new UserWorkspace
                    {
                        UserId = user.Id,
                        WorkspaceId = workspaceId,
                        IsSelected = workspaceId == updateTeamDto.WorkspacesIDs.First()
                    };
                    _context.UserWorkspaces.Add(newUw);
                }

                await _context.SaveChangesAsync();
                // Commit follows the final save, so a failure at any save rolls back the field
                // changes and the link replacement together.
                await transaction.CommitAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Member updated successfully.",
                };

            }
            catch (Exception e)
            {
                await transaction.RollbackAsync();
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = e.Message,
                };
            }
        }

        /// <summary>
        /// Deletes the listed members of the caller's team together with their signatures in one
        /// transaction; ids that are unknown or belong to another team are skipped without notice.
        /// </summary>
        public async Task<ResponseType> Delete(List<int> ids)
        {
            using var transaction = await _context.Database.BeginTransactionAsync();

            try
            {
                var userId = _jwtToken.ExtractUserId();
                // Unlike most methods here, the team key comes from ExtractParentService rather
                // than ParentId ?? Id.
                int parentId = await _extractParent.GetParentIdAsync(userId);

                List<User> usersToRemove = new();

                // One query per id; each member is loaded only if it belongs to the caller's team.
                foreach (int id in ids)
                {
                    User? obj = await _context.Users
                    .Include(u => u.Role)
                    .FirstOrDefaultAsync(u => u.Id == id && u.ParentId == parentId);

                    if (obj != null)
                    {
                        usersToRemove.Add(obj);
                    }
                }

                // 404 only when no id matched; if some match, the others are ignored and the call
                // still reports success.
                if (usersToRemove.Count == 0)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such member found with the provided id.",
                    };
                }

                List<int> userIds = usersToRemove.Select(x => x.Id).ToList();

                // Null UserId values are mapped to 0, so signatures without an owner are not
                // selected unless some member has Id 0.
                var signaturesToRemove = await _context.Signatures
                    .Where(sig => userIds.Contains(sig.UserId ?? 0))
                    .ToListAsync();

                if (signaturesToRemove.Any())
                {
                    // Signatures are deleted in their own save before the users are removed, both
                    // inside the same transaction.
                    _context.RemoveRange(signaturesToRemove);
                    await _context.SaveChangesAsync();
                }

                _context.Users.RemoveRange(usersToRemove);
                int i = await _context.SaveChangesAsync();

                // A save that changes no rows ends with 409 without committing, so the signature
                // deletions are not committed either.
                if (i <= 0)
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "Failed to remove the selected member, please try again.",
                    };
                }
                await transaction.CommitAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Member removed successfully.",
                };

            }
            catch (Exception e)
            {
                await transaction.RollbackAsync();
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = e.Message,
                };
            }
        }

        /// <summary>
        /// Sets the IsActive flag of one member of the caller's team; a member outside the team
        /// gives 404.
        /// </summary>
        public async Task<ResponseType> UpdateUserStatus(UpdateUserStatusDto updateUserStatusDto)
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();

                var userObj = await _context.Users
                    .FindAsync(userId);
                int parentId = userObj.ParentId ?? userObj.Id;

                User? user = await _context.Users
                    .FirstOrDefaultAsync(u => u.Id == updateUserStatusDto.Id && u.ParentId == parentId);

                if (user == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such user found with the provided id.",
                    };
                }

                user.IsActive = updateUserStatusDto.IsActive;

                // Update marks the whole entity as modified, so the save writes all its columns,
                // not only IsActive.
                _context.Users.Update(user);

                await _context.SaveChangesAsync();
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Status updated successfully.",
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }
        }

        /// <summary>
        /// Lists active users as id, full name, role name and 2FA flag, scoped to the caller's team
        /// when a caller can be identified.
        /// </summary>
        public async Task<ResponseType> GetUsersList()
        {
            try
            {
                IQueryable<User> query;

                // Token extraction or the user lookup may throw; the inner catch then falls back
                // to all active users instead of failing.
                try
                {
                    int userId = _jwtToken.ExtractUserId();
                    User? userObj = await _context.Users
                    .FirstOrDefaultAsync(query => query.Id == userId);

                    if (userObj != null)
                    {
                        int parentId = await _extractParent.GetParentIdAsync(userId);
                        // Team members excluding the parent account itself; this filters on
                        // Status, not on the IsActive flag set by UpdateUserStatus.
                        query = _context.Users
                        .Include(x => x.Role)
                        .Where(query => query.ParentId == parentId && query.Id != parentId && query.Status == UserStatus.Active);
                    }
                    else
                    {
                        // A token whose user id has no row also gets the unscoped list of all
                        // active users.
                        query = _context.Users
                        .Include(x => x.Role)
                        .Where(query => query.Status == UserStatus.Active);
                    }
                }
                catch
                {
                    query = _context.Users
                    .Include(x => x.Role)
                    .Where(query => query.Status == UserStatus.Active);
                }
                // The list is only read, so change tracking is turned off.
                List<User> users = await query.AsNoTracking().ToListAsync();

                if (users.Count == 0)
                {
                    // An empty result still carries an empty list in Data alongside the 404.
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No users found on the server!",
                        Data = new List<UserListSimpleResponse>()
                    };
                }
                var result = users.Select(u =>
                new UserListSimpleResponse
                {
                    Id = u.Id,
                    Name = $"{u.FirstName} {u.LastName}".Trim(),
                    Designation = u.Role?.Name ?? string.Empty,
                    Is2FaEnabled = u.Is2FaEnabled
                }).ToList();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Users retrieved successfully.",
                    Data = result
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.InnerException?.Message ?? ex.Message,
                };
            }
        }
        /// <summary>
        /// True when every distinct requested workspace is linked to the caller or to the parent
        /// account. Example: [3, 3, 5] becomes [3, 5]; if only 3 has such a link the count is 1,
        /// not 2, so the result is false. An empty list gives 0 == 0 and returns true.
        /// </summary>
        private async Task<bool> AreWorkspacesAccessible(IEnumerable<int> workspaceIds, int userId, int parentId)
        {
            var requested = workspaceIds.Distinct().ToList();
            int accessible = await _context.Workspaces
                .CountAsync(w => requested.Contains(w.Id) && w.UserWorkspaces.Any(uw => uw.UserId == parentId || uw.UserId == userId));
            return accessible == requested.Count;
        }
        /// <summary>
        /// Shared by Create and ResendEmail so both build the invitation body the same way from
        /// InvitationMailTemplate.
        /// </summary>
        private string GetEmailTemplate(string orgName, string sender, List<string> department, string role, string url, string orgLogo)
        {
            string template = InvitationMailTemplate.GetTemplate(orgName, sender, department, role, url, orgLogo);
            return template;
        }
    }

}
