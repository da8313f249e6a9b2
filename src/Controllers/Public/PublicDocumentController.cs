/*
 * Exposes the public document endpoints used by assignees: fetching documents, shared copies,
 * signatures, attachments, comments, downloads, and the status, field, approval and finalize
 * updates. Each action hands its bound DTO to the injected public-document repository and, in most
 * cases, replays the status code carried inside the repository's response as the HTTP status.
 * Actions that change document content or state first resolve the caller's IP address through
 * GetClientIpAddress and pass it to the repository along with the route id. Most of those actions
 * also catch any exception and turn it into a 500 body holding the exception message.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.DTO.PublicDocumentDto;
using e_signature_dotnet.Repositories.PublicDocument;
using e_signature_dotnet.src.DTO.PublicDocumentDto;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;


namespace e_signature_dotnet.src.Controllers.Public
{

    /// <summary>
    /// Relative action routes build on this prefix, so for example the base POST maps to
    /// api/find-documents. A route template that begins with a slash ignores the prefix.
    /// </summary>
    [Route("api/find-documents")]
	[ApiController]
	public class PublicDocumentController : ControllerBase
	{
		private readonly DatabaseContext _dbContext;
		/// <summary>
		/// Every action delegates to this repository. Its responses expose a StatusCode that the
		/// actions copy into the HTTP status.
		/// </summary>
		private readonly IPublicDocumentRepo _publicDocumentRepo;

		/// <summary>
		/// Both dependencies come from dependency injection. Only the repository is read by the
		/// actions.
		/// </summary>
		public PublicDocumentController(DatabaseContext dbContext, IPublicDocumentRepo publicDocumentRepo)
		{
			_dbContext = dbContext;
			_publicDocumentRepo = publicDocumentRepo;
		}

		/// <summary>
		/// With ApiController, complex parameters without a source attribute, like this DTO, are
		/// bound from the JSON body. An invalid model is answered with 400 before the action runs.
		/// </summary>
		[HttpPost]
		public async Task<IActionResult> GetDocument(PublicDocumentGetDto documentGetDto)
		{
			var response = await _publicDocumentRepo.GetDocument(documentGetDto);
			// The response object is serialized as the body, so callers see its StatusCode both in
			// the HTTP status and in the JSON.
			return StatusCode(response.StatusCode, response);
		}

        /// <summary>
        /// POST api/find-documents/request-renewals forwards the renewal request DTO unchanged.
        /// </summary>
        [HttpPost("request-renewals")]
		public async Task<IActionResult> RequestRenewalAsync(RequestRenewalDto dto)
		{
			var response = await _publicDocumentRepo.RequestRenewalAsync(dto);
			return StatusCode(response.StatusCode, response);
		}


       
        /// <summary>
        /// Takes the same DTO type as the base POST but calls the repository's shared-document
        /// lookup.
        /// </summary>
        [HttpPost("get-public-shared-document")]
        public async Task<IActionResult> GetPublicSharedDocument(PublicDocumentGetDto documentGetDto)
        {
            var response = await _publicDocumentRepo.GetPublicSharedDocument(documentGetDto);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// POST endpoint that reads the assignee's signatures for a public document.
        /// </summary>
        [HttpPost("fetch-assignee-signatures")]
        public async Task<IActionResult> GetPublicDocumentSignatures(PublicDocumentAssigneeSignatureDto dto)
        {
            var response = await _publicDocumentRepo.GetPublicDocumentSignatures(dto);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// Uploads signatures for an assignee. The remove endpoint below is its counterpart.
        /// </summary>
        [HttpPost("upload-assignee-signatures")]
        public async Task<IActionResult> UploadPublicSignatures(UploadPublicSignatureDto dto)
        {
            var response = await _publicDocumentRepo.UploadPublicSignatures(dto);
            return StatusCode(response.StatusCode, response);
        }

        [HttpPost("remove-assignee-signatures")]
        public async Task<IActionResult> RemovePublicSignatures(RemovePublicSignatureDto dto)
        {
            var response = await _publicDocumentRepo.RemovePublicSignatures(dto);
            return StatusCode(response.StatusCode, response);
        }





        /// <summary>
        /// Uses the same DTO type as the two lookups above but calls a third repository method.
        /// </summary>
        [HttpPost("shared-documents")]
        public async Task<IActionResult> GetSharedDocument(PublicDocumentGetDto documentGetDto)
        {
            var response = await _publicDocumentRepo.GetSharedDocument(documentGetDto);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// Only the RevisionRequest and Declined statuses are accepted. The caller's IP is passed
        /// along with the change.
        /// </summary>
        [HttpPut("update-document-statuses/{documentId}")]
        public async Task<IActionResult> UpdateDocumentStatus(int documentId, DocumentStatusUpdateDto statusUpdateDto)
        {
            // The IP is resolved before the try block. Unlike the other updates, an exception here
            // is not turned into the 500 body below.
            var ipAddress = GetClientIpAddress();
            if (string.IsNullOrEmpty(ipAddress))
            {
                var ip = HttpContext.Connection.RemoteIpAddress;
                ipAddress = ip?.IsIPv4MappedToIPv6 == true ? ip.MapToIPv4().ToString() : ip?.ToString();
            }

            if (String.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }

            try
            {
                // Accepts exactly two enum values. For example, a status of RevisionRequest passes
                // this check, while any other member gets a 400 without reaching the repository.
                if (statusUpdateDto.Status != e_signature_dotnet.Configurations.Enums.DocumentUpdateStatus.RevisionRequest && statusUpdateDto.Status != e_signature_dotnet.Configurations.Enums.DocumentUpdateStatus.Declined)
                {
                    // The anonymous object mirrors the StatusCode and Message shape of the
                    // repository responses, so clients can read errors the same way.
                    return StatusCode(StatusCodes.Status400BadRequest, new { StatusCode = 400, Message = "Invalid status provided." });
                }
                var response = await _publicDocumentRepo.UpdateDocumentStatus(documentId, statusUpdateDto, ipAddress);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                // Exceptions from the repository call end here. The raw exception message is
                // returned to the client with status 500.
                return StatusCode(StatusCodes.Status500InternalServerError, new { StatusCode = 500, Message = ex.Message });
            }
        }

        /// <summary>
        /// GET returns the attachment list for the route document id. A PUT to the same route adds
        /// one.
        /// </summary>
        [HttpGet("document-attachments/{documentId}")]
        public async Task<IActionResult> GetDocumentAttachments(int documentId)
        {
            var response = await _publicDocumentRepo.GetDocumentAttachments(documentId);
            return StatusCode(response.StatusCode, response);
        }

		/// <summary>
		/// FromForm binds a form or multipart body, so clients must send form fields rather than
		/// JSON. The id comes from the route.
		/// </summary>
		[HttpPut("document-attachments/{documentId}")]
		public async Task<IActionResult> AddDocumentAttachment([FromRoute]int documentId, [FromForm] AddDocumentAttachmentDto attachmentDto)
		{
			var response = await _publicDocumentRepo.AddDocumentAttachment(documentId, attachmentDto);
			return StatusCode(response.StatusCode, response);
		}

        /// <summary>
        /// The leading slash makes this route absolute, so it is served at
        /// /api/password-protected-doc/{documentId} rather than under api/find-documents.
        /// </summary>
        [HttpPut("/api/password-protected-doc/{documentId}")]
		public async Task<IActionResult> ProtectedDocAuth(int documentId, DocumentPasswordDto passwordDto)
		{
			var response = await _publicDocumentRepo.DocumentPassword(documentId, passwordDto);
			return StatusCode(response.StatusCode, response);
		}

        /// <summary>
        /// Shares the document identified in the route using the body DTO.
        /// </summary>
        [HttpPut("document-share/{documentId}")]
        public async Task<IActionResult> DocumentShare([FromRoute] int documentId, DocumentShareDto shareDto)
        {
            var response = await _publicDocumentRepo.DocumentShare(documentId, shareDto);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// Delegates the document to another party as described by the body DTO.
        /// </summary>
        [HttpPut("document-delegation/{documentId}")]
        public async Task<IActionResult> DocumentDelegate([FromRoute] int documentId, DelegationDocumentDto delegationDocument)
        {
            var response = await _publicDocumentRepo.DocumentDelegate(documentId, delegationDocument);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// assigneeEmail carries no source attribute and is a simple type, so ApiController binds
        /// it from the query string, for example ?assigneeEmail=... .
        /// </summary>
        [HttpGet("download/{documentId}")]
        public async Task<IActionResult> DocumentDownload([FromRoute] int documentId, string assigneeEmail)
        {
            var response = await _publicDocumentRepo.DocumentDownload(documentId, assigneeEmail);

            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// Declared as Task&lt;object&gt;, but the returned value is still an action result, which
        /// MVC executes the same way as IActionResult.
        /// </summary>
        [HttpGet("download-initiated-document/{documentId}")]
        public async Task<object> DownloadInitiatedDocument([FromRoute] int documentId, string assigneeEmail)
        {
            var response = await _publicDocumentRepo.DownloadInitiatedDocument(documentId, assigneeEmail);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// The signature update arrives as form data rather than JSON.
        /// </summary>
        [HttpPut("documents-sign/{documentId}")]
        public async Task<IActionResult> DocumentUpdateSign([FromRoute] int documentId, [FromForm] DocumentSignUpdateDto signUpdateDto)
        {
            try
            {
                var ipAddress = GetClientIpAddress();
                if (string.IsNullOrEmpty(ipAddress))
                {
                    var ip = HttpContext.Connection.RemoteIpAddress;
                    ipAddress = ip?.IsIPv4MappedToIPv6 == true ? ip.MapToIPv4().ToString() : ip?.ToString();
                }

                if (String.IsNullOrEmpty(ipAddress))
				{
					ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
				}

				// The resolved IP is passed with the signature data to the repository.
				var response = await _publicDocumentRepo.DocumentUpdateSign(documentId, signUpdateDto, ipAddress);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, new { StatusCode = 500, Message = ex.Message });
            }
        }

        /// <summary>
        /// Same IP resolution and error handling as the signature update, but with a JSON body for
        /// a date field.
        /// </summary>
        [HttpPut("documents-date/{documentId}")]
        public async Task<IActionResult> DocumentUpdateDate([FromRoute] int documentId, DocumentDateUpdateDto dateUpdateDto)
        {
            try
            {
                var ipAddress = GetClientIpAddress();
                if (string.IsNullOrEmpty(ipAddress))
                {
                    var ip = HttpContext.Connection.RemoteIpAddress;
                    ipAddress = ip?.IsIPv4MappedToIPv6 == true ? ip.MapToIPv4().ToString() : ip?.ToString();
                }

                if (String.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
                }

                var response = await _publicDocumentRepo.DocumentUpdateDate(documentId, dateUpdateDto, ipAddress);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, new { StatusCode = 500, Message = ex.Message });
            }
        }

        /// <summary>
        /// Same pattern, applied to a text field update.
        /// </summary>
        [HttpPut("documents-text/{documentId}")]
        public async Task<IActionResult> DocumentUpdateText([FromRoute] int documentId, DocumentTextUpdateDto textUpdateDto)
        {
            try
            {
                var ipAddress = GetClientIpAddress();
                if (string.IsNullOrEmpty(ipAddress))
                {
                    var ip = HttpContext.Connection.RemoteIpAddress;
                    ipAddress = ip?.IsIPv4MappedToIPv6 == true ? ip.MapToIPv4().ToString() : ip?.ToString();
                }

                if (String.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
                }

                var response = await _publicDocumentRepo.DocumentUpdateText(documentId, textUpdateDto, ipAddress);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, new { StatusCode = 500, Message = ex.Message });
            }
        }

        /// <summary>
        /// Adds a comment taken from the JSON body. There is no route id, so the document reference
        /// is expected inside the DTO.
        /// </summary>
        [HttpPost("documents-addcomment")]
        public async Task<IActionResult> DocumentAddComment(DocumentPublicComment docCommentDto)
        {
            try
            {
                var ipAddress = GetClientIpAddress();
                if (string.IsNullOrEmpty(ipAddress))
                {
                    var ip = HttpContext.Connection.RemoteIpAddress;
                    ipAddress = ip?.IsIPv4MappedToIPv6 == true ? ip.MapToIPv4().ToString() : ip?.ToString();
                }

                if (String.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
                }

                    var response = await _publicDocumentRepo.DocumentAddComment(docCommentDto, ipAddress);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, new { StatusCode = 500, Message = ex.Message });
            }
        }
        /// <summary>
        /// Returns comment overlays for a document.
        /// </summary>
        [HttpPost("documents-getoverlays")]
        public async Task<IActionResult> GetDocumentCommentsOverlay(DocumentGetPublicCommentOverlay docCommentDto)
        {
            
                var response = await _publicDocumentRepo.GetDocumentCommentsOverlay(docCommentDto);
                // Ok always sends HTTP 200, wrapping the whole repository response. Clients must
                // read its inner StatusCode to detect failures.
                return Ok(response);
            
        }

        /// <summary>
        /// Like the overlay endpoint, this replies with 200 regardless of the repository result.
        /// </summary>
        [HttpPost("documents-getcomments")]
        public async Task<IActionResult> GetDocumentComments(DocumentGetPublicComment docCommentDto)
        {

            var response = await _publicDocumentRepo.GetDocumentComments(docCommentDto);
            return Ok(response);

        }


        /// <summary>
        /// Records a checkbox-style approval with the caller's IP, using the same IP and error
        /// handling as the other updates.
        /// </summary>
        [HttpPut("documents-approve/{documentId}")]
        public async Task<IActionResult> DocumentUpdateApprove([FromRoute] int documentId, DocumentCheckboxUpdateDto checkboxUpdateDto)
        {
            try
            {
                var ipAddress = GetClientIpAddress();
                if (string.IsNullOrEmpty(ipAddress))
                {
                    var ip = HttpContext.Connection.RemoteIpAddress;
                    ipAddress = ip?.IsIPv4MappedToIPv6 == true ? ip.MapToIPv4().ToString() : ip?.ToString();
                }

                if (String.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
                }

                var response = await _publicDocumentRepo.DocumentUpdateApprove(documentId, checkboxUpdateDto, ipAddress);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, new { StatusCode = 500, Message = ex.Message });
            }
        }

        /// <summary>
        /// Produces the dotted IPv4 form whenever the connection address is an IPv4-mapped IPv6
        /// address. Other addresses keep their normal string form.
        /// </summary>
        private string GetClientIpAddress()
        {
            // Use the connection's remote IP; behind known proxies the forwarded headers middleware sets it
            var ip = HttpContext.Connection.RemoteIpAddress;
            var ipAddress = ip?.IsIPv4MappedToIPv6 == true ? ip.MapToIPv4().ToString() : ip?.ToString();

            // Remove IPv6 mapped prefix if present
            ipAddress = RemoveIPv6MappedPrefix(ipAddress);

            return ipAddress;
        }

        private string RemoveIPv6MappedPrefix(string ipAddress)
        {
            // The prefix match is case-sensitive, so only the lowercase form is stripped.
            if (ipAddress.StartsWith("::ffff:"))
            {
                ipAddress = ipAddress.Substring("::ffff:".Length);
            }
            return ipAddress;
        }

        /// <summary>
        /// Finalizes the document for the caller. It follows the same IP resolution and 500
        /// handling as the other update endpoints.
        /// </summary>
        [HttpPut("documents-finalize/{documentId}")]
        public async Task<IActionResult> DocumentFinalize([FromRoute] int documentId, DocumentFinalizeDto finalizeDto)
        {
            try
            {
                var ipAddress = GetClientIpAddress();
                if (string.IsNullOrEmpty(ipAddress))
                {
                    var ip = HttpContext.Connection.RemoteIpAddress;
                    ipAddress = ip?.IsIPv4MappedToIPv6 == true ? ip.MapToIPv4().ToString() : ip?.ToString();
                }

                if (String.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
                }

                // The repository receives the route id, the finalize DTO and the resolved IP, and
                // its StatusCode becomes the HTTP status.
                var response = await _publicDocumentRepo.DocumentFinalize(documentId, finalizeDto, ipAddress);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, new { StatusCode = 500, Message = ex.Message });
            }
        }
    }
}
