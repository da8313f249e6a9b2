/*
 * Forwards each ITeamService call unchanged to the injected ITeamRepo and returns the repository's
 * task as it is, without awaiting or wrapping it. The service holds no state except that
 * repository.
 */
using e_signature_dotnet.DTO;
using e_signature_dotnet.DTO.TeamDtos;
using e_signature_dotnet.Repositories.TeamRepos;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.Services.TeamServices;

/// <summary>
/// Hands each call on to ITeamRepo, which holds the team logic.
/// </summary>
public class TeamService : ITeamService
{
    private readonly ITeamRepo _repo;

    public TeamService(ITeamRepo repo)
    {
        _repo = repo;
    }

    /// <summary>
    /// These are not async methods, so an exception the repository throws before it returns a task
    /// reaches the caller directly rather than inside a faulted task.
    /// </summary>
    public Task<ResponseType> GetAll(ViewManagementUserDto dto) => _repo.GetAll(dto);
    public Task<ResponseType> GetOne(int id) => _repo.GetOne(id);
    public Task<ResponseType> Create(CreateTeamDto createTeamDto) => _repo.Create(createTeamDto);
    public Task<ResponseType> Update(UpdateTeamDto updateTeamDto, int id) => _repo.Update(updateTeamDto, id);
    /// <summary>
    /// The id list goes to the repository as given, so any handling of empty or repeated ids is
    /// left to the repository.
    /// </summary>
    public Task<ResponseType> Delete(List<int> id) => _repo.Delete(id);
    public Task<ResponseType> GetDDLData() => _repo.GetDDLData();
    public Task<ResponseType> UpdateUserStatus(UpdateUserStatusDto updateUserStatusDto) => _repo.UpdateUserStatus(updateUserStatusDto);
    public Task<ResponseType> GetUsersList() => _repo.GetUsersList();
}
