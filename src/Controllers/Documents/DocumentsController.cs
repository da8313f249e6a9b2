/*
 * Exposes an authenticated ASP.NET Core HTTP API for documents and templates: creating,
 * duplicating, updating, finalizing, deleting and downloading them, plus overlays, attachments,
 * videos, chats, settings and audit trails. Each action binds its input, often works out the
 * caller's IP address and numeric "Uid" claim, and forwards them to one of three injected back
 * ends. Those are the IDocuments service, the IDocumentRepo repository and, for public comments,
 * the IPublicDocumentRepo repository. Most actions then turn the returned object's StatusCode into
 * the HTTP status and send the whole object as the body. No request state is kept between calls
 * beyond the injected dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.DTO;
using e_signature_dotnet.DTO.Documents;
using e_signature_dotnet.Models;
using e_signature_dotnet.Repositories.DocRepo;
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.DTO.FileDtos;
using e_signature_dotnet.src.Services.Documents;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using e_signature_dotnet.Repositories.PublicDocument;
using e_signature_dotnet.src.DTO.PublicDocumentDto;
using System.Net.Mime;
using Microsoft.AspNetCore.SignalR;

namespace e_signature_dotnet.src.Controllers.Documents
{
    /// <summary>
    /// Every action's route is prefixed with "api", and [Authorize] on the class means none of them
    /// is reached without an authenticated user. [ApiController] infers binding sources: complex
    /// parameters come from the body and simple ones from the route or query string.
    /// </summary>
    [Route("api")]

    [ApiController] 
    [Authorize]
    public class DocumentsController : ControllerBase
    {
        private readonly DatabaseContext _context;
        /// <summary>
        /// Main document service; most actions forward to it and reuse the StatusCode of its result
        /// as the HTTP status.
        /// </summary>
        private readonly IDocuments documents;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Repository that handles re-activation, document updates, finalizing, overlay reads and
        /// recorded-video upload or removal, in place of the IDocuments service for those routes.
        /// </summary>
        private readonly IDocumentRepo _newDocRepo;
        /// <summary>
        /// Used only by DocumentAddComment.
        /// </summary>
        private readonly IPublicDocumentRepo _publicDocumentRepo;

     
        /// <summary>
        /// The dependency-injection container supplies all five dependencies when it builds the
        /// controller for each request.
        /// </summary>
        public DocumentsController(DatabaseContext context, IDocuments _documents, IConfiguration configuration, IDocumentRepo newDocRepo, IPublicDocumentRepo publicDocumentRepo)
        {

            _context = context;
            _configuration = configuration;
            _newDocRepo = newDocRepo;
            documents = _documents;
            _publicDocumentRepo = publicDocumentRepo;
        }

        // Helper Method  for Getting The Client Ip :
        private string GetClientIpAddress()
        {
            // Take the address from HttpContext.Connection.RemoteIpAddress (forwarded-headers
            // middleware, when configured, sets it behind a CDN/load balancer)
            var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
            // A dual-stack socket reports an IPv4 client as an IPv4-mapped IPv6 address. MapToIPv4
            // turns it back into plain dotted IPv4 text, while any other address is formatted as
            // is. A null RemoteIpAddress gives a null string here.
            string ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 if mapped
                : remoteIpAddress?.ToString();

            // Post-processing: Ensure ::ffff: prefix is removed
            ipAddress = RemoveIPv6MappedPrefix(ipAddress);

            // May be null when the connection has no remote address; callers check for null or
            // empty before using it.
            return ipAddress;
        }

        // Remove ::ffff: prefix
        private string RemoveIPv6MappedPrefix(string ipAddress)
        {
            // The null check keeps StartsWith from being called on a missing address. The prefix
            // check catches mapped text that arrives already formatted as a string.
            if (ipAddress != null && ipAddress.StartsWith("::ffff:"))
            {
                // "::ffff:" is seven characters long, so Substring(7) keeps only the IPv4 part
                // that follows it.
                ipAddress = ipAddress.Substring(7); // Remove the '::ffff:' part
            }
            return ipAddress;
        }


        /// <summary>
        /// Creates documents from a multipart form. 52428800 bytes is 50 MiB, so the request body
        /// may be up to 500 MiB.
        /// </summary>
        [HttpPost("documents")]
        [RequestSizeLimit(52428800 * 10)]
        public async Task<IActionResult> CreateDocumentsAsync([FromForm] AddDocumentDto documentDto)
        {
            // Get the client IP address
            var ipAddress = GetClientIpAddress();

            // Fallback if not found in headers (proxy/load balancer scenario)
            if (string.IsNullOrEmpty(ipAddress))
            {
                // Reached only when GetClientIpAddress returned null or empty. It reads the same
                // connection address without the prefix-stripping step.
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                    ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                    : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
            }


            // Fallback if ipAddress is still null (no headers, but direct connection)
            if (string.IsNullOrEmpty(ipAddress))
            {
                // Last attempt, using the raw connection address with no null-conditional access.
                // The same fallback sequence is repeated in each action below that records an IP.
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }

            // Requires a "Uid" claim holding an integer. If the claim is missing, FindFirst
            // returns null and reading Value throws; if it is not numeric, int.Parse throws
            // FormatException. Either way this happens before the service is called.
            var idClaim = HttpContext.User.FindFirst("Uid");
            var userId = int.Parse(idClaim.Value);

            // The service already returns an IActionResult, so it is passed straight back without
            // re-mapping its status.
            var result = await documents.CreateDocumentsAsync(documentDto,userId , ipAddress);
            return result;
        }

        /// <summary>
        /// Id is a simple type, so it binds from the query string, not the body.
        /// </summary>
        [HttpPost("duplicate")]
        public async Task<object> Duplicate(int Id)
        {
            var result = await documents.Duplicate(Id);
            return StatusCode(result.StatusCode, result);
        }
  
        /// <summary>
        /// The DTO is a complex type, so [ApiController] binds it from the JSON body.
        /// </summary>
        [HttpPost("duplicate-document")]
        public async Task<object> DuplicateDocument(DocumentDuplicateDto dto)
        {
            var result = await documents.DuplicateDocument(dto);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Takes the source document id from the query string. Only the id and the resolved IP are
        /// passed on.
        /// </summary>
        [HttpPost("save-as-template")]
        public async Task<object> SaveAsTemplate(int id)
        {
            var ipAddress = GetClientIpAddress();

            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                    ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                    : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
            }


            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }

            var idClaim = HttpContext.User.FindFirst("Uid");
            var userId = int.Parse(idClaim.Value);
            var result = await documents.SaveAsTemplate(id, ipAddress);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// The :int constraint means a non-numeric id does not match this route at all. The reason
        /// DTO comes from the body.
        /// </summary>
        [HttpPut("re-activate-document/{id:int}")]
        public async Task<object> ReActivateDocumentAsync(DocumentReActivateReasonDto dto, int id)
        {
            var idClaim = HttpContext.User.FindFirst("Uid");
            var userId = int.Parse(idClaim.Value);

            var ipAddress = GetClientIpAddress();
            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                    ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                    : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }
            // Re-activation goes through the repository, not the IDocuments service.
            var result = await _newDocRepo.ReActivateDocumentAsync(dto,id,ipAddress);
            return StatusCode(result.StatusCode, result);

        }

        /// <summary>
        /// The {id} segment has no type constraint. A non-numeric value fails model binding, and
        /// [ApiController] answers 400 before the action runs.
        /// </summary>
        [HttpPut("documents/{id}")]
        public async Task<object> UpdateDocument([FromBody] DocumentUpdateDto document, int id)
        {
            // The try covers claim parsing and IP lookup too, so a missing or bad "Uid" claim ends
            // in the catch branch.
            try
            {
                var idClaim = HttpContext.User.FindFirst("Uid");
                var userId = int.Parse(idClaim.Value);

                // Note: get clinet ip address
                var ipAddress = GetClientIpAddress();
                if (string.IsNullOrEmpty(ipAddress))
                {
                    var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                    ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                        ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                        : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
                }

                if (string.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
                }

                // The repository gets the DTO, the user id and the IP. The route id is not passed
                // to it.
                var result = await _newDocRepo.UpdateDocumentsAsyncOldMethod(document, userId,ipAddress);
                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                // Any exception is returned as a ResponseType body carrying StatusCode 500 and the
                // exception message. This object is not wrapped in StatusCode(...) like the
                // success path.
                return new ResponseType { StatusCode = 500, Message = ex.Message };
            }
        }

        [HttpPut("template/{id}")]
        public async Task<object> UpdateTemplate([FromBody] TemplateUpdateDto document, int id)
        {
            try
            {
                var idClaim = HttpContext.User.FindFirst("Uid");
                var userId = int.Parse(idClaim.Value);

                // Note: get clinet ip address
                var ipAddress = GetClientIpAddress();
                if (string.IsNullOrEmpty(ipAddress))
                {
                    var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                    ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                        ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                        : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
                }

                if (string.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
                }


                // Template updates go through the IDocuments service with the same user id and IP
                // inputs as document updates.
                var result = await documents.UpdateTemplateAsync(document, userId, ipAddress);
                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.Message };
            }
        }

        /// <summary>
        /// Takes no parameters; the service decides which chats to return.
        /// </summary>
        [HttpGet("document-chats")]
        public async Task<IActionResult> GetDocChats()
        {
            var result = await documents.GetDocChats();
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("document-chats/{documentId}")]
        public async Task<IActionResult> GetDocumentChats(int documentId)
        {
            try
            {
                var result = await documents.GetDocumentChats(documentId);
                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                // Failures are wrapped in ErrorResponse<string> with the exception message and
                // sent with HTTP 500.
                return StatusCode(500, new ErrorResponse<string>(ex.Message));
            }
        }

        [HttpPost("send-document-chats/{documentId}")]
        public async Task<IActionResult> SendDocumentChat([FromRoute] int documentId, DocumentChatSendDto documentChatSendDto)
        {
            try
            {
                // The document id comes from the route and the chat message DTO from the body.
                var result = await documents.SendDocumentChat(documentId, documentChatSendDto);
                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ErrorResponse<string>(ex.Message));
            }
        }

        /// <summary>
        /// Finalizes by id through the repository and records the caller's IP.
        /// </summary>
        [HttpPut("finalize-document/{id}")]
        public async Task<object> FinalizeDocument([FromRoute] int id)
        {
            var ipAddress = GetClientIpAddress();
            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                    ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                    : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }

            var result = await _newDocRepo.FinalizeDocument(id, ipAddress);
            return StatusCode(result.StatusCode, result);
        }


        /// <summary>
        /// Manual finalization takes its inputs from the body DTO instead of the route.
        /// </summary>
        [HttpPut("mannual-finalize-document")]
        public async Task<object> MannualFinalizeDocument(MannuaFinalizeDto mannuaFinalizeDto)
        {
            var ipAddress = GetClientIpAddress();
            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                    ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                    : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }

            var result = await _newDocRepo.MannualFinalizeDocument(mannuaFinalizeDto, ipAddress);
            return StatusCode(result.StatusCode, result);
        }


        /// <summary>
        /// Only the document id is forwarded; no IP or user id is recorded here.
        /// </summary>
        [HttpPut("resend-document/{id}")]
        public async Task<object> ResendDocument([FromRoute] int id)
        {
            var result = await documents.ResendDocument(id);
            return StatusCode(result.StatusCode, result);
        }

        // Generate Audit Trail
        [HttpGet("AuditTrail")]
        public async Task<object> AuditTrail(int documentId)
        {
            // documentId binds from the query string.
            var result = await documents.AuditTrail(documentId);
            return StatusCode(result.StatusCode, result);
        }

        // Generate Audit Trail for pdf file
        [HttpGet("audit-trail-pdf")]
        public async Task<object> AuditTrailPDF(int trialId)
        {
            // The parameter is a trail id, not a document id, and it binds from the query string.
            var result = await documents.AuditTrailPDF(trialId);
            return StatusCode(result.StatusCode, result);
        }


        [HttpGet("download-document/{documentId}")]
        public async Task<object> DownloadDocument(int documentId)
        {
            // The literal "download" is handed to the service as its second argument. Other
            // callers of the same service method may pass a different value.
            var result = await documents.DownloadDocument(documentId, "download");
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("download-original-document/{documentId}")]
        public async Task<object> DownloadOriginalDocument(int documentId)
        {
            var result = await documents.DownloadOriginalDocument(documentId);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("download-initated-document-auth/{documentId}")]
        public async Task<object> DownloadInitiatedDocumentAuth(int documentId)
        {
            var result = await documents.DownloadInitiatedDocumentAuth(documentId);
            return StatusCode(result.StatusCode, result);
        }
        /// <summary>
        /// Uses POST so the filter and paging DTO can travel in the JSON body.
        /// </summary>
        [HttpPost("get-documents")]
        public async Task<object> GetDocument(GetDocumentViewDto dto)
        {
            var result = await documents.GetDocumentsAsync(dto);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("get-document-data-by-id")]
        public async Task<object> GetDocumentsDataById(int id)
        {
            var result = await documents.GetDocumentsDataById(id);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Same POST-with-body pattern as GetDocument, but for templates.
        /// </summary>
        [HttpPost("get-templates")]
        public async Task<object> GetTemplate(GetTemplateViewDto dto)
        {
            var result = await documents.GetTemplateAsync(dto);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// The ids come from the body of the DELETE request, and reason comes from the query
        /// string, defaulting to an empty string. An empty list is passed on unchanged.
        /// </summary>
        [HttpDelete("templates")]
        public async Task<object> DeleteTemplates([FromBody] List<int> templateIds, string reason = "")
        {
            var result = await documents.DeleteTemplates(templateIds, reason);
            return StatusCode(result.StatusCode, result);
        }

        [HttpDelete("documents")]
        public async Task<object> DeleteAllDocuments([FromBody] List<int> documentIds, string reason = "")
        {
            var ipAddress = GetClientIpAddress();
            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                    ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                    : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }

            // Unlike DeleteTemplates, bulk document deletion also records the caller's IP.
            var result = await documents.DeleteAllDocuments(documentIds, ipAddress, reason);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Looks up settings by document id.
        /// </summary>
        [HttpGet("document-settings/{docId}")]
        public async Task<object> GetDocumentSettingsById([FromRoute] int docId)
        {
            var result = await documents.GetDocumentSettingsById(docId);
            return StatusCode(result.StatusCode, result);

        }

        /// <summary>
        /// The route value is the settings record id, not the document id.
        /// </summary>
        [HttpPut("update-settings/{settingsId}")]
        public async Task<object> UpdateDocumentSettings([FromRoute] int settingsId, DocumentSettingUpdateDto dto)
        {
            var result = await documents.UpdateDocumentSettings(settingsId, dto);
            return StatusCode(result.StatusCode, result);

        }

        /// <summary>
        /// StatusCode(...) returns an ObjectResult, which converts to ActionResult&lt;Document&gt;.
        /// The body is the service's result object, not a bare Document.
        /// </summary>
        [HttpGet("documents/{id}")]
        public async Task<ActionResult<Document>> GetDocumentById(int id)
        {
            var result = await documents.GetDocumentsIdAsync(id);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Overlays are read from the repository, not from the IDocuments service.
        /// </summary>
        [HttpGet("get-my-document-overlays/{id}")]
        public async Task<ActionResult<Document>> GetMyDocumentOverlaysById(int id)
        {
            var result = await _newDocRepo.GetDocumentOverlays(id);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// id binds from the query string. The user id and IP are both forwarded, and the service's
        /// IActionResult is returned as is.
        /// </summary>
        [HttpDelete("document")]
        public async Task<IActionResult> DeleteDocument(int id)
        {
            var idClaim = HttpContext.User.FindFirst("Uid");
            var userId = int.Parse(idClaim.Value);
            var ipAddress = GetClientIpAddress();
            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                    ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                    : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }
            var result = await documents.DeleteDocumentAsync(id, userId,ipAddress);
            return result;
        }

        [HttpGet("download-both")]
        public async Task<object> DownlaodBothDocs(int documentId)
        {

            // One document id is enough; the service works out both files from it.
            var result = await documents.DownlaodBothDocs(documentId);
            return StatusCode(result.StatusCode, result);
        }


        /// <summary>
        /// [FromForm] binds a multipart form, unlike the other overlay updates below, which read
        /// JSON bodies.
        /// </summary>
        [HttpPut("overlay-signature")]
        public async Task<object> UpsertOverlaySignature([FromForm] UpsertOverlaySignature dto)
        {
            var ipAddress = GetClientIpAddress();
            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                    ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                    : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }
            var result = await documents.UpsertOverlaySignature(dto, ipAddress);
            return StatusCode(result.StatusCode, result);
        }

        [HttpPut("overlay-text")]
        public async Task<object> UpsertOverlayText([FromBody] UpsertOverlayText dto)
        {
            var ipAddress = GetClientIpAddress();
            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                    ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                    : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }

            // The DTO is unpacked so the service receives the overlay id, its new text, the IP and
            // the owning document id separately.
            var result = await documents.UpsertOverlayText(dto.id, dto.text, ipAddress, dto.DocumentId);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Same flow as UpsertOverlayText, with a checked flag in place of text.
        /// </summary>
        [HttpPut("overlay-isChecked")]
        public async Task<object> UpsertOverlayIsChecked([FromBody] UpsertOverlayIsChecked dto)
        {
            var ipAddress = GetClientIpAddress();
            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                    ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                    : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }

            var result = await documents.UpsertOverlayIsChecked(dto.id, dto.isChecked, ipAddress, dto.DocumentId);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Same flow again, carrying a date value.
        /// </summary>
        [HttpPut("overlay-Date")]
        public async Task<object> UpsertOverlayDateTime([FromBody] UpsertOverlayDate dto)
        {
            var ipAddress = GetClientIpAddress();
            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                    ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                    : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }
            var result = await documents.UpsertOverlayDateTime(dto.id, dto.Date, ipAddress, dto.DocumentId);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Multipart upload allowed up to 500 MiB of request body, like document creation.
        /// </summary>
        [HttpPost("document-attachment")]
        [RequestSizeLimit(52428800 * 10)]
        public async Task<object> CreateAttacnment([FromForm] CreateAttachmentDto dto)
        {
            var result = await documents.CreateAttachment(dto);
            return StatusCode(result.StatusCode, result);
        }

        [HttpDelete("document-attachment/{id}")]
        public async Task<object> DeleteAttacnment([FromRoute] int id)
        {
            var result = await documents.DeleteAttachment(id);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("document-attachments/{id}")]
        public async Task<object> GetAttacnments([FromRoute] int id)
        {
            var result = await documents.GetAttachments(id);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// The whole request may be 500 MiB, but MultipartBodyLengthLimit caps the multipart body
        /// at 100 MiB (52428800 × 2). The smaller limit is the one that applies to the form.
        /// </summary>
        [HttpPut("add-attachment-video/{documentId}")]
        [RequestFormLimits(MultipartBodyLengthLimit = 52428800 * 2)]
        [RequestSizeLimit(52428800 * 10)]
        public async Task<object> AddAttachmentVideo([FromRoute] int documentId, [FromForm] AddAttachmentVideoDto attachmentVideoDto)
        {
            try
            {
                var result = await documents.AddAttachmentVideo(documentId, attachmentVideoDto);
                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ErrorResponse<string>(ex.Message));
            }
        }

        /// <summary>
        /// Removal is keyed by document id, not by an attachment id.
        /// </summary>
        [HttpDelete("remove-attachment-video/{documentId}")]
        public async Task<object> RemoveAttachmentVideo([FromRoute] int documentId)
        {
            try
            {
                var result = await documents.RemoveAttachmentVideo(documentId);
                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ErrorResponse<string>(ex.Message));
            }
        }

        /// <summary>
        /// A DELETE that also takes a cancellation DTO from the request body alongside the route
        /// id.
        /// </summary>
        [HttpDelete("cancel-document/{documentId}")]
        public async Task<object> CancelDocument([FromRoute] int documentId, CancelationDto dto)
        {
            try
            {

                var result = await documents.CancelDocument(documentId, dto);

                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ErrorResponse<string>(ex.Message));
            }
        }

        /// <summary>
        /// Uses POST for a download. Only the document id from the route is sent to the service.
        /// </summary>
        [HttpPost("DownloadCertificate/{documentId}")]
        public async Task<object> DownloadCertificate([FromRoute] int documentId)
        {
            var result = await documents.DownloadCertificate(documentId);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Only the Name property of the body is forwarded, together with the route id.
        /// </summary>
        [HttpPut("rename-document/{id}")]
        public async Task<object> RenameDocument([FromRoute] int id, [FromBody] RenameDocument renameDocument)
        {

            var result = await documents.RenameDocument(id, renameDocument.Name);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("get-attachment-by-Id/{Id}")]
        public async Task<object> GetAttachmentById([FromRoute] int Id)
        {
            var result = await documents.GetAttachmentById(Id);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Both organizationId and query bind from the query string, and query is passed to the
        /// service unchanged.
        /// </summary>
        [HttpGet("search-document")]
        public async Task<object> SearchDocument(int organizationId, string query)
        {
            var result = await documents.SearchDocument(organizationId, query);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Same limits as AddAttachmentVideo: 100 MiB of multipart body inside a 500 MiB request.
        /// </summary>
        [HttpPut("upload-recorded-video")]
        [RequestFormLimits(MultipartBodyLengthLimit = 52428800 * 2)]
        [RequestSizeLimit(52428800 * 10)]
        public async Task<object> UploadRecordedVideo([FromForm] UploadRecordedVideoDto dto)
        {
            var result = await this._newDocRepo.UploadRecordedVideo(dto);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Bound to GET with an int-constrained route, and handled by the repository.
        /// </summary>
        [HttpGet("remove-recorded-video/{docId:int}")]
        public async Task<object> RemoveRecordedVideo(int docId)
        {
            var result = await this._newDocRepo.RemoveRecordedVideo(docId);
            return StatusCode(result.StatusCode, result);
        }

        //24/07 Public-Doc 
        [HttpPost("documents-addcomment")]
        public async Task<IActionResult> DocumentAddComment(DocumentPublicComment docCommentDto)
        {
            // The try covers the IP lookup as well as the repository call, so any exception
            // becomes a 500 response.
            try
            {
                var ipAddress = GetClientIpAddress();
                if (string.IsNullOrEmpty(ipAddress))
                {
                    var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                    ipAddress = remoteIpAddress?.IsIPv4MappedToIPv6 == true
                        ? remoteIpAddress.MapToIPv4().ToString() // Convert to IPv4 from mapped IPv6
                        : remoteIpAddress?.ToString(); // Use the RemoteIpAddress directly
                }

                if (string.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
                }
                var result = await _publicDocumentRepo.DocumentAddComment(docCommentDto, ipAddress);
                return StatusCode(result.StatusCode, result);
            }
            catch(Exception ex)
            {
                // Unlike the other handlers, failures here are wrapped in CodeMessageResponse<int,
                // string>, whose body holds the code 500 and the exception message.
                return StatusCode(500, new CodeMessageResponse<int, string>(500, ex.Message));
            }
        }
    }
}
