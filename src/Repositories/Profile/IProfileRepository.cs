/*
 * Profile contract with one operation: setting a timezone from a TimezoneSetDto.
 */
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.Repositories.Profile
{
    public interface IProfileRepository
    {
        Task<ResponseType> UpdateTimezone(TimezoneSetDto timezoneSetDto);

    }
}
