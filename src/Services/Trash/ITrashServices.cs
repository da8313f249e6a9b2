/*
 * Declares trash operations on organization documents: recovery or permanent deletion of a list of
 * ids, and a search over trashed documents.
 */
using e_signature_dotnet.DTO;
using e_signature_dotnet.src.Controllers;
using e_signature_dotnet.src.DTO;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Services.Trash
{
    public interface ITrashServices
    {
        Task<ActionResult> RecoverOrganizationDocuments([FromBody] List<int> documentIds);
        /// <summary>
        /// Permanent delete and search return the ResponseType wrapper, while recovery returns an
        /// action result.
        /// </summary>
        Task<e_signature_dotnet.Utils.ResponseType> PermanentOrganizationDocumentsDelete([FromBody] List<int> documentIds);
        Task<e_signature_dotnet.Utils.ResponseType> GetOrganizationTrashDocuments(TrashSearchRequest dto);
    }
}
