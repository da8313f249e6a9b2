/*
 * Exposes the public chat HTTP endpoints under api/public-chats, each passing its request DTO to
 * the injected chat repository. The repository result carries its own StatusCode, which becomes
 * the HTTP status while the whole result is sent as the body. Any exception becomes a 500 whose
 * body is { error = message }.
 */
using e_signature_dotnet.DTO.PublicChatDto;
using e_signature_dotnet.Repositories.PublicChat;
using e_signature_dotnet.Services;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;
using static System.Net.Mime.MediaTypeNames;


namespace e_signature_dotnet.src.Controllers.Public
{
    [Route("api/public-chats")]
    [ApiController]
    public class PublicsChatController : ControllerBase
    {

        private readonly IPublicChatRepo _publicChatRepo;
        public PublicsChatController(IPublicChatRepo publicChatRepo)
        {
            _publicChatRepo = publicChatRepo;
        }

        /// <summary>
        /// Fetching chats is a POST on the base route, with the GetChatDto read from the request
        /// body.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> GetChats(GetChatDto getChatDto)
        {
            try
            {
                var chats = await _publicChatRepo.GetAllChats(getChatDto);
                return StatusCode(chats.StatusCode, chats);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { error = ex.Message });
            }
        }

        [HttpPost("send")]
        public async Task<IActionResult> SendChat(SendChatDto sendChatDto)
        {
            try
            {
                var chats = await _publicChatRepo.SendChat(sendChatDto);
                return StatusCode(chats.StatusCode, chats);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { error = ex.Message });
            }
        }
    }
}
