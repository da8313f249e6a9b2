/*
 * Declares operations on request types. Every call returns ResponseType except the filtered list,
 * which returns an object shaped by GetRequestTypeViewDto.
 */
using e_signature_dotnet.DTO;
using e_signature_dotnet.Utils;
using e_signature_dotnet.src.DTO.TypeRequestDto;

namespace e_signature_dotnet.src.Services.TypeRequestServices
{
    public interface IRequestTypeServices
    {
        Task<ResponseType> GetRequestTypeByIdAsync(int id);
        Task<ResponseType> CreateRequestTypeAsync(RequestTypeDto requestType);
        /// <summary>
        /// Takes a list of ids, so one call can remove several request types.
        /// </summary>
        Task<ResponseType> DeleteMultipleRequestTypeAsync(List<int> ids);
        Task<ResponseType> UpdateRequestTypeAsync(int id, RequestTypeDto requestType);
        Task<object> GetRequestTypesAsync(GetRequestTypeViewDto dto);
    }
}
