/*
 * Contract for reaching a document without a user id: fetching shared documents, signatures and
 * attachments, and acting as an assignee by signing, dating, entering text, approving, commenting,
 * delegating, sharing, downloading, entering a password and finalizing. Several calls identify the
 * caller only by an assignee email. Every call returns Task<ResponseType>.
 */
using e_signature_dotnet.DTO.PublicDocumentDto;
using e_signature_dotnet.src.DTO.PublicDocumentDto;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.Repositories.PublicDocument
{
    public interface IPublicDocumentRepo
    {
        /// <summary>
        /// GetPublicSharedDocument, GetDocument and GetSharedDocument all take the same
        /// PublicDocumentGetDto input.
        /// </summary>
        Task<ResponseType> GetPublicSharedDocument(PublicDocumentGetDto documentGetDto);
        Task<ResponseType> GetPublicDocumentSignatures(PublicDocumentAssigneeSignatureDto dto);
        Task<ResponseType> UploadPublicSignatures(UploadPublicSignatureDto dto);
        Task<ResponseType> RemovePublicSignatures(RemovePublicSignatureDto dto);
        Task<ResponseType> GetDocument(PublicDocumentGetDto documentGetDto);
        Task<ResponseType> RequestRenewalAsync(RequestRenewalDto dto);
        Task<ResponseType> GetSharedDocument(PublicDocumentGetDto documentGetDto);
        /// <summary>
        /// The status change, sign, date, text, comment, approve and finalize calls take the client
        /// IP. The remaining calls do not.
        /// </summary>
        Task<ResponseType> UpdateDocumentStatus(int documentId, DocumentStatusUpdateDto updateDto, string ipAddress);
        Task<ResponseType> GetDocumentAttachments(int documentId);
        Task<ResponseType> AddDocumentAttachment(int documentId, AddDocumentAttachmentDto attachmentDto);
        Task<ResponseType> DocumentShare(int documentId, DocumentShareDto shareDto);
        /// <summary>
        /// Both download methods key on an assignee email rather than a request DTO.
        /// </summary>
        Task<ResponseType> DownloadInitiatedDocument(int documentId, string assigneeEmail);
        Task<ResponseType> DocumentDelegate(int documentId, DelegationDocumentDto delegationDocument);
        Task<ResponseType> DocumentDownload(int documentId, string assigneeEmail);
        Task<ResponseType> DocumentUpdateSign(int documentId, DocumentSignUpdateDto signUpdateDto, string ipAddress);
        Task<ResponseType> DocumentUpdateDate(int documentId, DocumentDateUpdateDto dateUpdateDto, string ipAddress);
        Task<ResponseType> DocumentUpdateText(int documentId, DocumentTextUpdateDto textUpdateDto, string ipAddress);
        Task<ResponseType> DocumentAddComment(DocumentPublicComment docCommentDto, string ipAddress);
        Task<ResponseType> DocumentUpdateApprove(int documentId, DocumentCheckboxUpdateDto checkboxUpdateDto, string ipAddress);
        Task<ResponseType> DocumentFinalize(int documentId, DocumentFinalizeDto finalizeDto, string ipAddress);
        Task<ResponseType> DocumentPassword(int documentId, DocumentPasswordDto passwordDto);
        /// <summary>
        /// The overlay query and the plain comment query use separate DTO types.
        /// </summary>
        Task<ResponseType> GetDocumentCommentsOverlay(DocumentGetPublicCommentOverlay docCommentDto);
        Task<ResponseType> GetDocumentComments(DocumentGetPublicComment docCommentDto);



        
    }
}
