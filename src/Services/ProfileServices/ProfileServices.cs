/*
 * Serves a user's profile: it builds a profile view with organizations, workspaces and the MFA and
 * auto-logout settings in force, runs two one-time-code flows (changing the email address and
 * confirming the current password), sets the first password of an invited user, and updates name,
 * phone, password, profile image, cover, and MFA and logout settings. Writing methods change
 * entities tracked by the shared database context and commit them with SaveChangesAsync. Some
 * methods act on the user id taken from the JWT and others on an id passed in the argument or
 * request. Both code flows write the same OtpCode column, so each new code replaces the one stored
 * before it. Every method returning ResponseType turns an exception into a 500 response carrying
 * the exception message.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.DTO.Profile;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.ObjectStorage;
using e_signature_dotnet.Utils.TokenClaims;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.src.Utils.ConifgOptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using BCrypt.Net;
using System.Security.Cryptography;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.src.DTO.Mfa;


namespace e_signature_dotnet.src.Services.ProfileServices;

public class ProfileServices : IProfileServices
{
    /// <summary>
    /// Entities loaded through this context with FindAsync or queries are tracked. Assigning their
    /// properties and then calling SaveChangesAsync is how the updates in this class reach the
    /// database.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly IObjectStorageService _objectStorageService;
    private readonly IConfiguration _configuration;

    /// <summary>
    /// Supplies the caller's user id to the methods that act on the signed-in user.
    /// GetProfileAsync, UpdateUserProfileAsync and the MFA and logout settings methods take the id
    /// from their argument or request instead.
    /// </summary>
    private readonly IJwtToken _jwtToken;
    private readonly IUploadFileService _uploadFileService;
    private readonly IMailSender _mailSender;
    private readonly IWebHostEnvironment _environment;
    private readonly IGoogleStorage _googleStorage;
    /// <summary>
    /// Bound storage configuration, read once in the constructor. Its bucket name is used when an
    /// organization logo is copied for the password-reset email.
    /// </summary>
    private readonly GCSConfigOptions _options;

    public ProfileServices(
        DatabaseContext context,
        IObjectStorageService objectStorageService,
        IConfiguration configuration,

        IJwtToken jwtToken,
        IUploadFileService uploadFileService,
        IMailSender mailSender,
        IWebHostEnvironment environment,
        IGoogleStorage googleStorage,
        IOptions<GCSConfigOptions> options
    )
    {
        _context = context;
        _objectStorageService = objectStorageService;
        _configuration = configuration;

        _jwtToken = jwtToken;
        _uploadFileService = uploadFileService;
        _mailSender = mailSender;
        _environment = environment;
        _googleStorage = googleStorage;
        _options = options.Value;
    }



    /// <summary>
    /// Returns null for an unknown user. Otherwise it fills the DTO from the user row, adds the
    /// organizations and workspaces the user may see, and applies the MFA and logout settings of
    /// the parent account when the user is a member rather than an admin. Exceptions are not
    /// converted here, unlike in the other methods.
    /// </summary>
    public async Task<ViewProfileDataDto> GetProfileAsync(int userId)
    {
        try
        {

            // The cover image is included so that its type, color and image can be read below
            // without a second query.
            var user = await _context.Users.Include(x => x.CoverImage).Where(u => u.Id == userId).FirstOrDefaultAsync();

            if (user == null)
            {
                return null;
            }
            string? imageProfile = null;
            // An empty string means no profile image. Only a non-empty key is resolved through the
            // upload service, and its FilePath becomes the returned image link.
            if (user.ImageProfile != "")
            {
                var response = await _uploadFileService.GetFile(user.ImageProfile);
                imageProfile = response.FilePath;
            }


            // CoverPhoto holds the color when the linked cover is of Color type and the image
            // otherwise. Both cover fields stay null when no cover is linked. CoverColor is the
            // user's own custom color, which UpdateCoverImage sets.
            var profileData = new ViewProfileDataDto
            {
                Id = user.Id,
                FirstName = user.FirstName,
                LastName = user.LastName,
                PhoneNumber = user.PhoneNumber,
                CountryCode = user.CountryCode,
                Email = user.Email,
                ProfileImage = imageProfile,
                Status = user.Status.ToString(),
                CoverPhotoType = user.CoverImage?.ImageType.ToString(),
                CoverPhoto = user.CoverImage?.ImageType == e_signature_dotnet.Configurations.Enums.CoverImageType.Color ? user.CoverImage?.Color : user.CoverImage?.Image,
                CoverColor = user.CustomCoverColor,
            };

            // The root account is the user itself when it has no parent or is its own parent. For
            // example, user 7 with ParentId 7 gives 7, and user 9 with ParentId 7 also gives 7.
            int? parentId;

            // Check if parentId is null or equal to user.Id
            if (user.ParentId == null || user.ParentId == user.Id)
            {
                parentId = user.Id;
            }
            else
            {
                parentId = user.ParentId;
            }

            User organizationData = new User();
            // Check if parentId equals user's id
            if (parentId == user.Id)
            {
                // A root account sees every organization it owns, with all of that organization's
                // workspaces.
                organizationData = await _context.Users
                    .Include(user => user.Organizations)
                        .ThenInclude(org => org.Workspaces)
                    .Include(u => u.UserWorkspaces)
                    .Where(u => u.Id == parentId)
                    .FirstOrDefaultAsync();
            }
            else
            {
                // A member sees only the workspaces it belongs to through UserWorkspaces, so their
                // ids are collected first to filter the parent's organizations.
                var listOfWorkspaces = await _context.Workspaces
                    .Include(uw => uw.UserWorkspaces)
                    .Where(x => x.UserWorkspaces.Any(uw => uw.UserId == userId))
                    .Select(x => x.Id)
                    .ToListAsync();


                // The filtered include trims each organization's Workspaces to the member's ids.
                // The Where clause also requires the parent to have at least one organization with
                // any workspace; otherwise the result is null and the organization list stays
                // empty.
                organizationData = await _context.Users
                .Include(user => user.Organizations)
                    .ThenInclude(org => org.Workspaces.Where(w => listOfWorkspaces.Contains(w.Id)))
                .Where(u => u.Id == parentId && u.Organizations.Any(org => org.Workspaces.Any()))
                .FirstOrDefaultAsync();

                if (organizationData != null)
                {
                    // Organizations left with no visible workspace are dropped. For example, if
                    // the parent owns A with workspaces 1 and 2 and B with workspace 3, a member
                    // of workspace 2 sees only A with workspace 2.
                    organizationData.Organizations = organizationData.Organizations
                    .Where(org => org.Workspaces.Any(w => listOfWorkspaces.Contains(w.Id))).ToList();
                };
            }

            var organizations = new List<ViewProfileOrganizationDto>();

            if (organizationData != null)
            {
                if (organizationData.Organizations.Count > 0)
                {
                    foreach (var organization in organizationData.Organizations)
                    {
                        var item = new ViewProfileOrganizationDto
                        {
                            organizationId = organization.Id,
                            Name = organization.Name,
                        };

                        string? logoPath = null;

                        if (organization.Logo != null)
                        {
                            // A signed URL is generated for each organization that has a logo,
                            // which costs one storage call per such organization.
                            logoPath = await _googleStorage.GenerateSignedUrl(organization.Logo);
                        }

                        item.Logo = logoPath;

                        var organizationWorkspaces = new List<ViewProfileWorkspacesDto>();
                        if (organization.Workspaces.Count > 0)
                        {
                            foreach (var workspace in organization.Workspaces)
                            {
                                var wItem = new ViewProfileWorkspacesDto
                                {
                                    workspaceId = workspace.Id,
                                    name = workspace.Title
                                };
                                organizationWorkspaces.Add(wItem);
                            }
                        }
                        item.Workspaces = organizationWorkspaces;
                        organizations.Add(item);
                    }

                }
            }
            profileData.OrganizationsData = organizations;
            // This is the same test that chose parentId above, so isAdmin is true exactly when
            // parentId equals the user's own id.
            var isAdmin = user.ParentId == null || user.ParentId == user.Id;
            profileData.IsAdmin = isAdmin;
            profileData.Is2FaEnabled = user.Is2FaEnabled;
            profileData.IsAdmin2FaConfigured = user.IsAdmin2FaConfigured;
            profileData.MfaTimeoutType = user.MfaTimeoutType.ToString().ToLower();
            profileData.MfaTimeoutHour = user.MfaTimeoutHour;
            profileData.MfaTimeoutMinutes = user.MfaTimeoutMinutes;
            profileData.LogoutTimeoutHour = user.LogoutTimeoutHour;
            profileData.LogoutTimeoutMinute = user.LogoutTimeoutMinute;
            profileData.LogoutTimeoutType = user.LogoutTimeoutType.ToString().ToLower();
            profileData.IsTwoFactorEnabled = user.IsTwoFactorEnabled;


            // Calculate IsMfaDue if MFA is enabled and due
            var isMfaDue = false;
            // For an admin, parentId is the user's own id, so parentUser is the user itself.
            var parentUser = await _context.Users.Where(q => q.Id == parentId).FirstOrDefaultAsync();
            if (isAdmin)
            {
                // An admin is always reported as due for MFA, whatever its last verification time.
                isMfaDue = true;
            }
            else if (user.Is2FaEnabled | isAdmin && parentUser != null && parentUser.MfaTimeoutType == TimeoutTypeEnum.Default)
            {


                // Only non-admins reach this branch, so isAdmin is false. Because | binds tighter
                // than &&, the test reduces to Is2FaEnabled with a parent on the default timeout.
                // Example: a verification 30 hours ago gives 30 >= 24, so MFA is due; one 10 hours
                // ago gives not due.
                if (user.LastMfaVerifiedAt.HasValue)
                {
                    // last MFA was more than 24 hours ago; MFA is due
                    isMfaDue = (DateTime.UtcNow - user.LastMfaVerifiedAt.Value).TotalHours >= 24;
                }
                else
                {
                    // no MFA has been performed yet; MFA is due
                    isMfaDue = true;
                }
            }
            else if (user.Is2FaEnabled | isAdmin && parentUser != null && parentUser.MfaTimeoutType == TimeoutTypeEnum.Custom)
            {
                // A parent on the custom timeout makes MFA due on every profile load. Members
                // without 2FA, or without a parent row, keep false.
                isMfaDue = true;
            }

            profileData.IsMfaDue = isMfaDue;
            // When isAdmin is false, ParentId is never null, so this covers every member. The
            // member's own logout values are replaced by the default with no hours. Then the
            // parent's MFA and logout settings overwrite them, but only if the parent row exists.
            // With no parent row, the member keeps its own MFA values and gets the default logout.
            if (isAdmin == false && user.ParentId != null)
            {
                profileData.LogoutTimeoutType = LogoutTimeoutTypeEnum.Default.ToString().ToLower();
                profileData.LogoutTimeoutHour = null;
                profileData.LogoutTimeoutMinute = null;

                if (parentUser != null)
                {
                    profileData.IsAdmin2FaConfigured = parentUser.IsAdmin2FaConfigured;
                    profileData.MfaTimeoutType = parentUser.MfaTimeoutType.ToString().ToLower();
                    profileData.MfaTimeoutHour = parentUser.MfaTimeoutHour;
                    profileData.MfaTimeoutMinutes = parentUser.MfaTimeoutMinutes;
                    profileData.LogoutTimeoutHour = parentUser.LogoutTimeoutHour;
                    profileData.LogoutTimeoutMinute = parentUser.LogoutTimeoutMinute;
                    profileData.LogoutTimeoutType = parentUser.LogoutTimeoutType.ToString().ToLower();
                }
            }
            return profileData;
        }
        catch (Exception e)
        {
            // Rethrowing keeps the original exception and stack, so callers receive failures from
            // this method directly instead of as a 500 ResponseType.
            throw;
        }
    }

    /// <summary>
    /// First step of an email change. The code is mailed to the address given, not to the user's
    /// current one, and the success message is returned as soon as the code is stored.
    /// PrfVerifyNewOtpCodeAsync completes the change.
    /// </summary>
    public async Task<ResponseType> PrfEmailAsync(string email)
    {
        try
        {

            int userId = _jwtToken.ExtractUserId();
            var user = await _context.Users.FindAsync(userId);

            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No such user found with the provided id."
                };
            }

            // The upper bound of GetInt32 is exclusive, so the code falls in 100000–999998 and
            // always has six digits.
            string otpCode = RandomNumberGenerator.GetInt32(100000, 999999).ToString();

            var template = OtpCodeTemplate.GetTemplate();
            template = template.Replace("{{code}}", otpCode);

            // The mail goes out before the code is saved. If sending throws, a 500 is returned and
            // the previous OtpCode stays. If the save fails after sending, the emailed code will
            // not match anything stored.
            await _mailSender.SendEmail(email, "OTP Code to reset your email address", template);

            // The code is kept with the address it was sent to, so only that address can be set with it.
            user.OtpCode = $"{otpCode}:{email}";

            // Update marks the whole user entity as modified, so every column is written, not only
            // OtpCode.
            _context.Users.Update(user);
            await _context.SaveChangesAsync();

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Email has been updated successfully!"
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
    /// Checks the current password against the stored BCrypt hash and, if it matches, mails a bare
    /// code to the registered address. PrfVerifyOtpCodeAsync is the method that accepts this code,
    /// since no address is attached to it.
    /// </summary>
    public async Task<ResponseType> PrfVerifyPasswordAsync(string password)
    {
        try
        {

            int userId = _jwtToken.ExtractUserId();
            var user = await _context.Users.FindAsync(userId);

            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No such user found with the provided id."
                };
            }

            var isValid = BCrypt.Net.BCrypt.Verify(password, user.Password);
            if (!isValid)
            {
                return new ResponseType
                {
                    StatusCode = 400,
                    Message = "The provided password is invalid."
                };
            }

            string otpCode = RandomNumberGenerator.GetInt32(100000, 999999).ToString();

            var template = OtpCodeTemplate.GetTemplate();
            template = template.Replace("{{code}}", otpCode);

            await _mailSender.SendEmail(user.Email, "OTP Code to reset your email address", template);

            // Because this stores the code without an address, PrfVerifyNewOtpCodeAsync never
            // accepts it. A later PrfEmailAsync call replaces it.
            user.OtpCode = otpCode;

            _context.Users.Update(user);
            await _context.SaveChangesAsync();

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Password matched & an OTP has been sent on your registered email!"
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
    /// Completes an email change by matching the code together with the address it was sent to,
    /// then writing that address as the user's email.
    /// </summary>
    public async Task<ResponseType> PrfVerifyNewOtpCodeAsync(string otp, string newEmail)
    {
        try
        {

            int userId = _jwtToken.ExtractUserId();
            var user = await _context.Users.FindAsync(userId);

            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No such user found with the provided id."
                };
            }

            // Example: code 482913 sent to address A is stored as "482913:A". A request with
            // 482913 and address B builds "482913:B", which does not match, so it returns 400 and
            // the email stays unchanged.
            if (user.OtpCode != $"{otp}:{newEmail}")
            {
                return new ResponseType
                {
                    StatusCode = 400,
                    Message = "Invalid OTP code provided!"
                };
            }
            user.Email = newEmail;
            
            _context.Users.Update(user);
            await _context.SaveChangesAsync();

            return new ResponseType
            {
                StatusCode = 200,
                Message = "OTP matched!"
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
    /// Only compares the submitted code with the stored one; it changes nothing and saves nothing.
    /// </summary>
    public async Task<ResponseType> PrfVerifyOtpCodeAsync(string otp)
    {
        try
        {

            int userId = _jwtToken.ExtractUserId();
            var user = await _context.Users.FindAsync(userId);

            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No such user found with the provided id."
                };
            }

            // This is a plain string comparison. After PrfEmailAsync the stored value ends in
            // ":address", so a bare code fails here until PrfVerifyPasswordAsync stores a new one.
            if (user.OtpCode != otp)
            {
                return new ResponseType
                {
                    StatusCode = 400,
                    Message = "Invalid OTP code provided!"
                };
            }

            return new ResponseType
            {
                StatusCode = 200,
                Message = "OTP matched!"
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
    /// Lists every cover image grouped by its type name, with each entry carrying id, image, color
    /// and type.
    /// </summary>
    public async Task<ResponseType> GetCoverImages()
    {
        try
        {
            var covers = await _context.CoverImages
                .Select(c => new { c.Id, c.Image, c.Color, ImageType = c.ImageType.ToString() })
                .ToListAsync();

            if (covers == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No cover images found with the provided id."
                };
            }

            // Grouping happens in memory after the query. For example, two Color rows and one
            // Image row give two groups, one per type, holding two covers and one cover.
            var data = covers.GroupBy(c => c.ImageType)
                            .Select(group => new { type = group.Key, covers = group.ToList() })
                            .ToList();
            return new ResponseType
            {
                StatusCode = 200,
                Message = "Cover images retrieved successfully.",
                Data = data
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
    /// Lookup step for the invitation flow. It answers 409 when the invitation was already
    /// accepted; otherwise it returns the user entity, with its Role loaded, as Data.
    /// </summary>
    public async Task<ResponseType> SetNewProfile()
    {
        try
        {

            int userId = _jwtToken.ExtractUserId();

            var user = await _context.Users.Include(x => x.Role)
            .Where(x => x.Id == userId)
            .FirstOrDefaultAsync();


            if (user != null)
            {

                if (user.InvitationStatus == InvitationStatusEnum.Accepted)
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "No user profile exists on the server! please make sure you have a valid URL."
                    };
                }

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Data found.",
                    Data = user
                };
            }
            return new ResponseType
            {
                StatusCode = 404,
                Message = "User not found."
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
    /// Accepts an invitation by setting the first password. It works only once per user, because
    /// the status it sets makes any later call return 409.
    /// </summary>
    public async Task<ResponseType> SetNewProfile(SetNewProfileDto setNewProfileDto)
    {
        try
        {

            int userId = _jwtToken.ExtractUserId();

            var user = await _context.Users.FindAsync(userId);

            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No such user found with the provided id."
                };
            }

            if (user.InvitationStatus == InvitationStatusEnum.Accepted)
            {
                return new ResponseType
                {
                    StatusCode = 409,
                    Message = "User profile already activated/verified."
                };
            }

            // The password is stored only as a BCrypt hash. The account becomes Active and the
            // invitation Accepted in the same save.
            user.Password = BCrypt.Net.BCrypt.HashPassword(setNewProfileDto.Password);
            user.Status = UserStatus.Active;
            user.InvitationStatus = InvitationStatusEnum.Accepted;
            user.UpdatedAd = DateTime.UtcNow;

            await _context.SaveChangesAsync();


            return new ResponseType
            {
                StatusCode = 200,
                Message = "User password set successfully."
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
    /// Acts on the id passed in, not on the JWT user. Password checks run only when a current
    /// password is supplied; name and phone are written in every successful call.
    /// </summary>
    public async Task<ResponseType> UpdateUserProfileAsync(int userId, UpdateProfileDto updateProfileDto)
    {
        try
        {
            var user = await _context.Users.FindAsync(userId);

            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No such user found with the provided id."
                };
            }



            if (updateProfileDto.Password != null && !string.IsNullOrEmpty(updateProfileDto.Password))
            {

                // This runs before the current password is checked. For example, if NewPassword
                // equals the stored password, the result is 409 whether or not the current
                // password given is right.
                if (!string.IsNullOrEmpty(updateProfileDto.NewPassword) && BCrypt.Net.BCrypt.Verify(updateProfileDto.NewPassword, user.Password))
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "New password cannot be same as previous."
                    };
                }

                if (!BCrypt.Net.BCrypt.Verify(updateProfileDto.Password, user.Password))
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                       
                        Message = "Invalid password, Please make sure you have provided a valid password."
                    };
                }

                // A correct current password with an empty NewPassword leaves the password
                // unchanged and sends no email.
                if (!string.IsNullOrEmpty(updateProfileDto.NewPassword))
                {
                    if (!(updateProfileDto.NewPassword.Equals(updateProfileDto.ConfirmPassword)))
                    {
                        return new ResponseType
                        {
                            StatusCode = 409,
                       
                            Message = "Password mismatch, The password and confirmation password doesn't match."
                        };
                    }

                    user.Password = BCrypt.Net.BCrypt.HashPassword(updateProfileDto.NewPassword);


                            //Password Reset Success Email template.
                            var fUrl = _configuration["FrontEndURL:URL"];

                            //organization logo needs to be included.
                            var organization = await _context.Organizations.Where(query => query.UserId == user.Id).FirstOrDefaultAsync();
                            // Only the first organization owned by this user is used. With none,
                            // the name and logo passed to the template are empty strings.
                            var receiverOrgName = organization?.Name ?? "";
                            string? orgLogo = organization?.Logo ?? "";

                            if (!string.IsNullOrEmpty(orgLogo))
                            {
                                //defer a copy to public storage location for sending in org profile
                                var copyResponse = await _googleStorage.CopyToPublicBucketAsync(
                                    _options.GoogleCloudStorageBucketName ?? "",
                                     orgLogo, orgLogo);
                                // The template receives the FilePath of the public copy instead of
                                // the storage key.
                                orgLogo = copyResponse.FilePath;
                            }
                            var emailTemplate2 = PasswordResetSuccessEmailTemplate.GetTemplate(receiverOrgName, fUrl ?? "", orgLogo);

                            // Send the email
                            await _mailSender.SendEmail(user.Email, $"Password Reset Successfully", emailTemplate2);
                    
                }
            }

            // Update user data
            user.FirstName = updateProfileDto.FirstName;
            // The DTO values replace the stored ones as given. The new password hash is committed
            // by the same SaveChangesAsync call. The success email is sent before that call, so if
            // sending throws, nothing is saved and a 500 is returned.
            user.LastName = updateProfileDto.LastName;
            user.CountryCode = updateProfileDto.CountryCode;
            user.PhoneNumber = updateProfileDto.PhoneNumber;

            // Save changes to the database
            await _context.SaveChangesAsync();

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Profile updated successfully."
            };
        }
        catch (Exception ex)
        {
            // Handle exceptions and return an appropriate error response
            return new ResponseType
            {
                StatusCode = 500,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Uploads the image to the configured profile folder, then stores the returned path on the
    /// signed-in user. A missing folder setting stops the call before any lookup or upload.
    /// </summary>
    public async Task<ResponseType> UpdateProfileImageAsync(UpdateImageProfileDto updateImageProfileDto)
    {
        try
        {

            int userId = _jwtToken.ExtractUserId();
            string? profilePath = _configuration["FilePaths:Profile"];

            // Ensure profilePath is not null or handle it accordingly
            if (profilePath == null)
            {
                return new ResponseType
                {
                    StatusCode = 409,
                    Message = "No path specified for the profile picture, Please contact your service provider."
                };
            }

            var user = await _context.Users.FindAsync(userId);

            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No authenticated user found."
                };
            }

            // Any status other than 200 from the upload service is passed back to the caller with
            // its message, and the user row is left untouched.
            FileUploadResponseType response = await _uploadFileService.UploadFile(profilePath, updateImageProfileDto.ImageProfile);

            // Check if the file upload was successful
            if (response.StatusCode != 200)
            {
                return new ResponseType
                {
                    StatusCode = response.StatusCode,
                    Message = response.Message
                };
            }

            // Save the file path in the database
            user.ImageProfile = response.FilePath;

            // SaveChangesAsync returns the number of rows written. If the tracker sees no change,
            // for example when the path is identical, it returns 0 and this method answers 409.
            int status = await _context.SaveChangesAsync();

            // Ensure status is greater than zero and assigned
            if (status <= 0)
            {
                return new ResponseType
                {
                    StatusCode = 409,
                    Message = "Failed to update profile image."
                };
            }

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Profile image updated successfully.",
                Data = new { imagePath = response.FilePath }
            };
        }
        catch (Exception ex)
        {
            // Handle exceptions and return an appropriate error response
            return new ResponseType
            {
                StatusCode = 500,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Either links one of the stored cover images or switches the user to a custom color. The
    /// chosen path alone decides which of the two cover fields change.
    /// </summary>
    public async Task<ResponseType> UpdateCoverImage(ProfileCoverImageUpdateDto updateDto)
    {

        try
        {
            int userId = _jwtToken.ExtractUserId();

            var user = await _context.Users.FindAsync(userId);
            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No such user found!"
                };
            }

            if (updateDto.IsCoverPhoto == true)
            {
                var cover = await _context.CoverImages.FindAsync(updateDto.CoverPhotoId);
                if (cover == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such cover image found!"
                    };
                }

                // Linking a stored cover leaves CustomCoverColor as it was, so GetProfileAsync
                // still reports the earlier custom color in CoverColor.
                user.CoverImageId = cover.Id;
                await _context.SaveChangesAsync();

            }
            else
            {
                // Clearing the link and storing the color together means GetProfileAsync returns
                // null cover type and photo with the custom color in CoverColor.
                user.CoverImageId = null;
                user.CustomCoverColor = updateDto.Color;
                await _context.SaveChangesAsync();
            }


            return new ResponseType
            {
                StatusCode = 200,
                Message = "Cover image updated successfully."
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
       /// Sets Is2FaEnabled on the given user and on its direct children in one save. The response
       /// message speaks of all users regardless of how many rows changed.
       /// </summary>
       public async Task<ResponseType> ToggleEnforcedMfa(ToggleMfaRequest request)
    {
        try
        {
            // A non-numeric userId makes int.Parse throw, which the catch turns into a 500.
            int userId = int.Parse(request.userId);
            User? user = await _context.Users.FirstOrDefaultAsync(x => x.Id == userId);
            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "User not found"
                };
            }
            user.Is2FaEnabled = request.IsMfa;



            // Fetch all users whose ParentId matches the user
            List<User> users = await _context.Users
                .Where(query => query.ParentId == user.Id)
                .ToListAsync();

            // Only one level is covered: children of children keep their old value. A user whose
            // ParentId is its own id also appears in this list, as the same tracked entity, so it
            // receives the same value.
            if (users.Count > 0)
            {
                foreach (User u in users)
                {
                    u.Is2FaEnabled = request.IsMfa;
                }
            }
            


            await _context.SaveChangesAsync();
            return new ResponseType
            {
                StatusCode = 200,
                Message = request.IsMfa ? "You have successfully turned on the MFA for all users!" : "You have successfully turned off the MFA for all users!"
            };

        }
        catch (Exception ex)
        {
            return new ResponseType
            {
                StatusCode = 500,
                Message = ex.InnerException?.Message ?? ex.Message
            };
        }
    }

        /// <summary>
        /// Only IsAdmin2FaConfigured is set; Is2FaEnabled on this user and its children is left as
        /// it was.
        /// </summary>
        public async Task<ResponseType> EnableMfa(EnableDisableMfaRequest request)
    {
        try
        {
            int userId = int.Parse(request.userId);
            User? user = await _context.Users.FirstOrDefaultAsync(x => x.Id == userId);
            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "User not found"
                };
            }
            user.IsAdmin2FaConfigured = true;
            

            await _context.SaveChangesAsync();
            return new ResponseType
            {
                StatusCode = 200,
                Message = "You have successfully enabled the MFA"
            };
        }
        catch (Exception ex)
        {
            return new ResponseType
            {
                StatusCode = 500,
                Message = ex.InnerException?.Message ?? ex.Message
            };
        }
    }
    /// <summary>
    /// Mirror of EnableMfa: clears IsAdmin2FaConfigured only, leaving Is2FaEnabled untouched.
    /// </summary>
    public async Task<ResponseType> DisableMfa(EnableDisableMfaRequest request)
    {
        try
        {
            int userId = int.Parse(request.userId);
            User? user = await _context.Users.FirstOrDefaultAsync(x => x.Id == userId);
            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "User not found"
                };
            }
            user.IsAdmin2FaConfigured = false;
            

            await _context.SaveChangesAsync();
            return new ResponseType
            {
                StatusCode = 200,
                Message = "You have successfully disabled the MFA"
            };
        }
        catch (Exception ex)
        {
            return new ResponseType
            {
                StatusCode = 500,
                Message = ex.InnerException?.Message ?? ex.Message
            };
        }
    }

    /// <summary>
    /// Ids with no matching user are skipped silently. A 404 comes back only when none of the
    /// listed ids exist.
    /// </summary>
    public async Task<ResponseType> Update2FaEnabledAsync(Update2FaEnabledRequest request)
    {
        try
        {


            List<User>? user = await _context.Users.Where(x => request.UserIdList.Contains(x.Id)).ToListAsync();
            if (user == null || user.Count == 0)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "User not found"
                };
            }
            foreach (User u in user)
            {
                u.Is2FaEnabled = request.Is2FaEnabled;
            }

            await _context.SaveChangesAsync();
            return new ResponseType
            {
                StatusCode = 200,
                Message = request.Is2FaEnabled ? "You have successfully enabled 2FA for the user." : "You have successfully disabled 2FA for the user."
            };
        }
        catch (Exception ex)
        {
            return new ResponseType
            {
                StatusCode = 500,
                Message = ex.InnerException?.Message ?? ex.Message
            };
        }
    }

        /// <summary>
        /// Hour and minute are stored as strings. Type 0 gives Default with "24" and "0". Any other
        /// value gives Custom with "0" and "0", and the request carries no hour or minute for it.
        /// </summary>
        public async Task<ResponseType> ConfigureMfaSessionAsync(ConfigureMfaSessionRequest request)
    {
        try
        {
            int userId = int.Parse(request.userId);
            User? user = await _context.Users.FirstOrDefaultAsync(x => x.Id == userId);
            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "User not found"
                };
            }
            if (request.TimeoutType == 0)
            {
                user.MfaTimeoutType = TimeoutTypeEnum.Default;
                user.MfaTimeoutHour = "24";
                user.MfaTimeoutMinutes = "0";
            }
            else
            {
                user.MfaTimeoutType = TimeoutTypeEnum.Custom;
                user.MfaTimeoutHour = "0";
                user.MfaTimeoutMinutes = "0";
            }


            await _context.SaveChangesAsync();
            return new ResponseType
            {
                StatusCode = 200,
                Message = "MFA session timeout setting updated successfully!"
            };
        }
        catch (Exception ex)
        {
            return new ResponseType
            {
                StatusCode = 500,
                Message = ex.InnerException?.Message ?? ex.Message
            };
        }
    }

            public async Task<ResponseType> ConfigureLogoutSessionAsync(ConfigureLogoutSessionRequest request)
    {
        try
        {
            int userId = int.Parse(request.userId);
            User? user = await _context.Users.FirstOrDefaultAsync(x => x.Id == userId);
            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "User not found"
                };
            }
            // Any value other than 0 selects Custom, but hour and minute are copied only for
            // exactly 1. For example, type 1 with 2 and 30 stores "2" and "30", while type 2
            // stores Custom with both values null.
            user.LogoutTimeoutType = request.LogoutTimeoutType == 0 ? LogoutTimeoutTypeEnum.Default : LogoutTimeoutTypeEnum.Custom;
            user.LogoutTimeoutHour = null;
            user.LogoutTimeoutMinute = null;
            if (request.LogoutTimeoutType == 1)
            {
                user.LogoutTimeoutHour = request.Hour.ToString();
                user.LogoutTimeoutMinute = request.Minute.ToString();
            }

            await _context.SaveChangesAsync();
            return new ResponseType
            {
                StatusCode = 200,
                Message = "Auto logout (for inactivity) settings updated successfully!"
            };
        }
        catch (Exception ex)
        {
            return new ResponseType
            {
                StatusCode = 500,
                Message = ex.InnerException?.Message ?? ex.Message
            };
        }
    }
}
