using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.Services.Trash;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using static System.Formats.Asn1.AsnWriter;

namespace e_signature_dotnet.src.Controllers.Trash
{
    /// <summary>
    /// Routes hang directly off api, for example api/Trash and api/recover-trash, and require an
    /// authenticated caller.
    /// </summary>
    [Route("api")]
    [ApiController]
    [Authorize]
    public class TrashController : ControllerBase
    {
        private readonly ITrashServices Trash;
        public TrashController(ITrashServices _Trash, DatabaseContext _context)
        {
          
            Trash = _Trash;

        }

        /// <summary>
        /// This method used to Organization Trashed documents.
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost("Trash")]
        public async Task<object> GetTrashItems([FromBody] DTO.TrashSearchRequest dto)
        {
            ResponseType response;
            response = await Trash.GetOrganizationTrashDocuments(dto);

            return response;
        }
        /// <summary>
        /// This method used to get Recover Organization Trash documents.
        /// </summary>
        /// <param name="documentid"></param>
        /// <returns></returns>
        [HttpPost("recover-trash")]
        public async Task<ActionResult> RecoverTrashItem(List<int> documentid)
        {
            // The service builds the ActionResult itself; this endpoint passes it through
            // unchanged.
            return await Trash.RecoverOrganizationDocuments(documentid);
        }
        /// <summary>
        /// This method used to Delete Organization documents.
        /// </summary>
        /// <param name="documentid"></param>
        /// <returns></returns>
        [HttpDelete("permanent-delete-trash")]
        public async Task<object> PermanentDeleteTrashItem(List<int> documentid)
        {
            ResponseType response;
            response = await Trash.PermanentOrganizationDocumentsDelete(documentid);

            // The HTTP status is copied from ResponseType.StatusCode, so the status line matches
            // the body.
            return StatusCode(response.StatusCode, response);
        }

    }
}
