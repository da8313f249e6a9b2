/*
 * Contract for document chat: list a document's recipients and groups, send to an existing or a
 * new chat, and read a chat's messages. All five calls return Task<ResponseType>.
 */
using e_signature_dotnet.DTO.DocChatDto;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.Repositories.DocChatRepo
{
    public interface IDocChatRepo
    {
        Task<ResponseType> ListRecipientAsync(int documentId);
        Task<ResponseType> ListDocGroupAsync(int documentId);
        Task<ResponseType> SendDocChatAsync(SendDocChatRequest dto);
        Task<ResponseType> SendNewDocChatAsync(SendNewDocChatRequest dto);
        Task<ResponseType> ListChatMessageAsync(int chatId, int documentId);
    }
}
