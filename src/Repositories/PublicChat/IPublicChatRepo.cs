/*
 * Two public-chat contracts. INewPublicDocChatRepo scopes groups and chats by document id plus an
 * email. IPublicChatRepo instead takes whole request DTOs for reading and sending chats.
 */
using e_signature_dotnet.DTO;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.Repositories.PublicChat
{
    public interface INewPublicDocChatRepo
    {
        Task<ResponseType> ListPublicDocGroupAsync(int documentId, string email);
        Task<ResponseType> GetAllChatAsync(int documentId, int groupId, string email); 
        Task<ResponseType> SendPublicDocChatAsync(PublicDocChatSendRequest dto);

    }

    public interface IPublicChatRepo
    { 
        Task<ResponseType> GetAllChats(DTO.PublicChatDto.GetChatDto getChatDto);
        Task<ResponseType> SendChat(DTO.PublicChatDto.SendChatDto sendChatDto);

    }
}
