/*
 * Declares the asynchronous data-access contract for teams and their users, covering listing,
 * single lookup, creation, update, bulk deletion, dropdown data, status changes and email resends.
 * Every operation returns a ResponseType.
 */
using e_signature_dotnet.DTO;
using e_signature_dotnet.DTO.TeamDtos;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.Repositories.TeamRepos;

public interface ITeamRepo
{
    Task<ResponseType> GetAll(ViewManagementUserDto dto);
    Task<ResponseType> GetOne(int id);
    Task<ResponseType> Create(CreateTeamDto createTeamDto);
    Task<ResponseType> Update(UpdateTeamDto updateTeamDto, int id);
    /// <summary>
    /// Takes a list, so several records can be deleted in one call.
    /// </summary>
    Task<ResponseType> Delete(List<int> ids);  
    Task<ResponseType> GetDDLData();
    Task<ResponseType> ResendEmail(int Id);
    Task<ResponseType> UpdateUserStatus(UpdateUserStatusDto updateUserStatusDto);
    Task<ResponseType> GetUsersList();

}
