/*
 * Contract for documents and templates across their life: listing, create, update, delete,
 * overlays, attachments, chats, audit trail and downloads. Most members return ResponseType;
 * CreateDocumentsAsync and DeleteDocumentAsync return MVC action results instead, and
 * CreateAndGetInitiatedDocument returns a raw tuple. Calls that change state often take the
 * caller's IP, and several deletions take a reason.
 */
using e_signature_dotnet.DTO;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http.HttpResults;

namespace e_signature_dotnet.src.Services.Documents;

using DTO.Documents;
using Microsoft.AspNetCore.Mvc;


public interface IDocuments
{
    Task<ResponseType> GetDocumentsAsync(GetDocumentViewDto dto);
    Task<ResponseType> GetDocumentsIdAsync(int id);
    Task<IActionResult> CreateDocumentsAsync(
            [FromBody] AddDocumentDto Document,int CurrentUser,string Ip
        );
    Task<IActionResult> DeleteDocumentAsync([FromBody] int id, int CurrentUser, string Ip);
    Task<ResponseType> UpdateDocumentsAsync(DocumentUpdateDto Document, int CurrentUser, string Ip);
    Task<ResponseType> GetTemplateAsync(GetTemplateViewDto dto);
    /// <summary>
    /// Deletes many templates in one call, with one shared reason.
    /// </summary>
    Task<ResponseType> DeleteTemplates(List<int> templateIds, string reason);
    Task<ResponseType> GetDocumentSettingsById(int docId);
    Task<ResponseType> UpdateDocumentSettings(int settingsId ,DocumentSettingUpdateDto dto);
    /// <summary>
    /// Batch delete; the IP and reason apply to every id in the list.
    /// </summary>
    Task<ResponseType> DeleteAllDocuments(List<int> documentIds ,string Ip, string reason);
    Task<ResponseType> Duplicate(int Id);
    /// <summary>
    /// Overlay upserts differ by value type: this one takes a DTO, the others take an overlay id,
    /// its value and the document id, with dates passed as strings.
    /// </summary>
    Task<ResponseType> UpsertOverlaySignature(UpsertOverlaySignature dto,string ipAddress);
    Task<ResponseType> UpsertOverlayText(int id,string text,string ipAddress ,int documentId);
    Task<ResponseType> UpsertOverlayIsChecked(int id,bool isChecked,string ipAddress ,int documentId);
    Task<ResponseType> UpsertOverlayDateTime(int id,string date,string ipAddress ,int documentId);
    Task<ResponseType> CreateAttachment(CreateAttachmentDto dto);
    Task<ResponseType> DeleteAttachment(int id);
    Task<ResponseType> GetAttachments(int id);
    Task<ResponseType> GetMyDocumentOverlaysById(int id);
    Task<ResponseType> AddAttachmentVideo(int documentId, AddAttachmentVideoDto addAttachmentVideoDto);
    Task<ResponseType> RemoveAttachmentVideo(int documentId);
    Task<ResponseType> CancelDocument(int documentId, CancelationDto dto);
    Task<ResponseType> DuplicateDocument(DocumentDuplicateDto dto);
    Task<ResponseType> AuditTrail(int documentId);
    Task<ResponseType> GetDocumentChats(int documentId);
    Task<ResponseType> SendDocumentChat(int documentId, DocumentChatSendDto sendDocumentChat);
    /// <summary>
    /// type defaults to "download", so callers that omit it get that mode.
    /// </summary>
    Task<ResponseType> DownloadDocument(int documentId, string type = "download");
    Task<ResponseType> DownloadCertificate(int documentId);
    Task<ResponseType> GetDocChats();
    Task<ResponseType> ResendDocument(int id);
    Task<ResponseType> SaveAsTemplate(int id, string clientIp);
    Task<ResponseType> DownlaodBothDocs(int documentId);
    Task<ResponseType> UpdateTemplateAsync(TemplateUpdateDto updateDocument, int CurrentUser, string Ip);
    
    Task<ResponseType> RenameDocument(int id, string name);
    Task<ResponseType> GetAttachmentById(int id);
    Task<ResponseType> GetDocumentsDataById(int id);
    /// <summary>
    /// Takes a trail id, not a document id as AuditTrail does.
    /// </summary>
    Task<ResponseType> AuditTrailPDF(int trialId);

    /// <summary>
    /// Search is scoped by organization id plus a query string.
    /// </summary>
    Task<ResponseType> SearchDocument(int organizationId, string query);
    Task<ResponseType> DownloadOriginalDocument(int documentId);

    Task<ResponseType> DownloadInitiatedDocumentAuth(int documentId);
    /// <summary>
    /// Works on a loaded Document entity rather than an id, and returns a string paired with the
    /// file bytes.
    /// </summary>
    Task<(string, byte[])> CreateAndGetInitiatedDocument(Document document);
}
