/*
 * Lookup data for drop-down lists: roles as entities, and request types for a type string and
 * document id.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Repositories.DropDownListRepositories
{
    public interface IDropDownListRepo
    {
        Task<List<Role>> GetRolesAsync();
        Task<ResponseType> GetRequestTypes(string type, int documentId);
    }
}
