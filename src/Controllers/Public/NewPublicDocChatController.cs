/*
 * Exposes three HTTP endpoints under the api route for public document chat: list a document's
 * chat groups, read the messages of one group, and send a message. Each action passes its inputs
 * straight to the injected repository. It returns the repository's ResponseType as the body, with
 * that object's StatusCode as the HTTP status, so the repository alone decides the success or
 * failure code.
 */
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO;
using e_signature_dotnet.Repositories.PublicChat;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.Mails;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.Controllers.Public
{
    [Route("api")]
    [ApiController]
    public class NewPublicDocChatController : ControllerBase
    {
        private readonly INewPublicDocChatRepo _repo;
        public NewPublicDocChatController(INewPublicDocChatRepo repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// The int route constraint means a non-numeric documentId does not match this route and
        /// never reaches the action. assigneeEmail is read from the query string.
        /// </summary>
        [HttpGet("list-public-doc-groups/{documentId:int}")]
        public async Task<object> ListPublicDocGroupAsync(int documentId, [FromQuery] string assigneeEmail)
        {
            ResponseType? response;
            var result = await _repo.ListPublicDocGroupAsync(documentId, assigneeEmail);
            response = result;
            return StatusCode(response.StatusCode, response);
        }



        [HttpGet("get-public-doc-chats/{documentId:int}/{groupId:int}")]
        public async Task<object> GetAllChatAsync(int documentId, int groupId, [FromQuery] string assigneeEmail)
        {
            ResponseType? response;
            var result = await _repo.GetAllChatAsync(documentId, groupId, assigneeEmail);
            response = result;
            return StatusCode(response.StatusCode, response);
        }



        [HttpPost("send-public-doc-chat")]
        public async Task<object> SendPublicDocChatAsync(PublicDocChatSendRequest dto)
        {
            ResponseType? response;
            var result = await _repo.SendPublicDocChatAsync(dto);
            response = result;
            return StatusCode(response.StatusCode, response);
        }
    }
}
