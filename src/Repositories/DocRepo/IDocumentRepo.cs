/*
 * Document-editing contract covering updates, overlays, automatic or manual finalizing,
 * reactivation, and recorded-video upload and removal, mostly keyed by document id and often the
 * client IP. Every method except ProcessFinalizedDocument returns a ResponseType. That one returns
 * a bare Task, so its outcome shows only through completion or exceptions.
 */
using e_signature_dotnet.DTO.Documents;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.DTO.FileDtos;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Utils;
using DocumentUpdateDto = e_signature_dotnet.src.DTO.Documents.DocumentUpdateDto;

namespace e_signature_dotnet.Repositories.DocRepo
{
    public interface IDocumentRepo
    {
        Task<ResponseType> UpdateDocumentsAsync(DocumentUpdateDto updateDocument, int currentUser, string ip);
        Task<ResponseType> GetDocumentOverlays(int id);
        Task<ResponseType> UpdateDocumentsAsyncOldMethod(DocumentUpdateDto documentDto, int currentUser, string ip);
        Task<ResponseType> FinalizeDocument(int docId, string ipAddress);
        Task<ResponseType> MannualFinalizeDocument(MannuaFinalizeDto mannuaFinalizeDto, string ipAddress);
        Task<ResponseType> ReActivateDocumentAsync(DocumentReActivateReasonDto dto, int docId, string ipAddress);
        Task<ResponseType> UploadRecordedVideo(UploadRecordedVideoDto dto);
        Task<ResponseType> RemoveRecordedVideo(int docId);
        Task ProcessFinalizedDocument(int documentId, string docTitle, ICollection<Attachment> attachments, Assignee assignee, User currentUser, string organizationName, string orgLogo);
    }
}
