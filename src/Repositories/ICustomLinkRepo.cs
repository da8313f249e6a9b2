/*
 * Contract for custom links: add, clone, drag, resize, update and remove, each async with a
 * ResponseType result. Removal takes only the link id, while every other call takes a request
 * object.
 */
using e_signature_dotnet.DTO.CustomLinkDto;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.Repositories
{
    public interface ICustomLinkRepo
    {
        Task<ResponseType> ResizeCustomLinkAsync(ResizeCustomLinkRequest dto);
        Task<ResponseType> UpdateCustomLinkAsync(CustomLinkRequest dto);
        Task<ResponseType> RemoveCustomLinkAsync(int customLinkId);
        Task<ResponseType> DragCustomLinkAsync(DragCustomLinkRequest dto);
        Task<ResponseType> AddCustomLinkAsync(AddCustomLinkRequest dto);
        Task<ResponseType> CloneCustomLinkAsync(CloneCustomLinkRequest dto);
    }
}
