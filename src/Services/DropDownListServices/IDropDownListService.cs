/*
 * Service layer for drop-down data, returning ResponseType for roles and for request types of a
 * document.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Services.DropDownListServices;

public interface IDropDownListService
{
    Task<ResponseType> GetRoles();
    Task<ResponseType> GetRequestTypes(string type, int docoumentId);
}
