/*
 * Declares the service-level team contract, which matches the repository's members except
 * ResendEmail. Every method is asynchronous and returns a ResponseType.
 */
using e_signature_dotnet.DTO;
using e_signature_dotnet.DTO.TeamDtos;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.Services.TeamServices;

public interface ITeamService
{
    Task<ResponseType> GetAll(ViewManagementUserDto dto);
    Task<ResponseType> GetOne(int id);
    Task<ResponseType> Create(CreateTeamDto createTeamDto);
    Task<ResponseType> Update(UpdateTeamDto updateTeamDto, int id);
    Task<ResponseType> Delete(List<int> id);
    Task<ResponseType> GetDDLData();
    Task<ResponseType> UpdateUserStatus(UpdateUserStatusDto updateUserStatusDto);
    Task<ResponseType> GetUsersList();

}
