/*
 * Declares profile operations: reading and updating profile data and images, changing email
 * through password and OTP checks, managing cover images, and configuring MFA and session
 * settings. Apart from GetProfileAsync, which returns a ViewProfileDataDto, every member reports
 * its outcome as a ResponseType.
 */
using e_signature_dotnet.DTO.Profile;
using e_signature_dotnet.src.DTO.Mfa;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Services.ProfileServices
{
    public interface IProfileServices
    {
        /// <summary>
        /// Takes an explicit userId and returns profile data directly, not wrapped in a
        /// ResponseType.
        /// </summary>
        Task<ViewProfileDataDto> GetProfileAsync(int userId);
        Task<ResponseType> UpdateUserProfileAsync(int userId, UpdateProfileDto updateProfileDto);
        /// <summary>
        /// Takes no user id, unlike UpdateUserProfileAsync, so which user is meant must come from
        /// the DTO or the caller context.
        /// </summary>
        Task<ResponseType> UpdateProfileImageAsync(UpdateImageProfileDto updateImageProfileDto);
        /// <summary>
        /// A parameterless overload sits beside one that takes a SetNewProfileDto.
        /// </summary>
        Task<ResponseType> SetNewProfile();
        Task<ResponseType> SetNewProfile(SetNewProfileDto setNewProfileDto);
        Task<ResponseType> PrfVerifyOtpCodeAsync(string otp);
        Task<ResponseType> PrfEmailAsync(string email);
        Task<ResponseType> PrfVerifyPasswordAsync(string password);
        /// <summary>
        /// Takes both the code and the new email address, while PrfVerifyOtpCodeAsync takes only a
        /// code.
        /// </summary>
        Task<ResponseType> PrfVerifyNewOtpCodeAsync(string otp, string newEmail);

        Task<ResponseType> GetCoverImages();
        Task<ResponseType> UpdateCoverImage(ProfileCoverImageUpdateDto updateDto);

        /// <summary>
        /// Enforcing MFA uses a ToggleMfaRequest, while enabling and disabling share
        /// EnableDisableMfaRequest.
        /// </summary>
        Task<ResponseType> ToggleEnforcedMfa(ToggleMfaRequest request);
        Task<ResponseType> EnableMfa(EnableDisableMfaRequest request);
        Task<ResponseType> DisableMfa(EnableDisableMfaRequest request);
        Task<ResponseType> Update2FaEnabledAsync(Update2FaEnabledRequest request);
        Task<ResponseType> ConfigureMfaSessionAsync(ConfigureMfaSessionRequest request);
        Task<ResponseType> ConfigureLogoutSessionAsync(ConfigureLogoutSessionRequest request);
    }

}
