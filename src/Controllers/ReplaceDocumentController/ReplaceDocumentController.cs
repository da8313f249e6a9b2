/*
 * Exposes an authorized POST endpoint at api/replace-document that passes a replace-document
 * request, along with the caller's IP address, to the injected repository. The address comes from
 * the connection's remote endpoint, and IPv4-mapped IPv6 forms are reduced to plain IPv4 text. The
 * repository's ResponseType supplies both the HTTP status code and the response body.
 */
using e_signature_dotnet.Repositories.ReplaceDocumentRepo;
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers.ReplaceDocumentController
{
    [ApiController]
    [Route("api/replace-document")]
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class ReplaceDocumentController : ControllerBase
    {
        /// <summary>
        /// Set once by the constructor from dependency injection and used by every request to this
        /// controller.
        /// </summary>
        private readonly IReplaceDocumentRepo replaceDocumentRepo;
        public ReplaceDocumentController(IReplaceDocumentRepo repo)
        {
            this.replaceDocumentRepo = repo;
        }
        private string GetClientIpAddress()
        {
                // Take the client's IP address from the connection rather than request headers
                string? ipAddress;

                // Use the connection's remote IP address
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                if (remoteIpAddress != null && remoteIpAddress.IsIPv4MappedToIPv6)
                {
                    ipAddress = remoteIpAddress.MapToIPv4().ToString();
                }
                else
                {
                    ipAddress = remoteIpAddress?.ToString();
                }

                // Remove the IPv6 prefix if present
                ipAddress = RemoveIPv6MappedPrefix(ipAddress);

                return ipAddress;
        }

        private string RemoveIPv6MappedPrefix(string ipAddress)
        {
            if (ipAddress.StartsWith("::ffff:"))
            {
                ipAddress = ipAddress.Substring("::ffff:".Length);
            }
            return ipAddress;
        }

        [HttpPost]
        public async Task<IActionResult> ReplaceDocument(ReplaceDocumentDto replaceDocumentDto)
        {
            var ipAddress = GetClientIpAddress();

            // If the helper returned an empty value, the same connection lookup is repeated here
            // before the repository call.
            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
                if (remoteIpAddress != null && remoteIpAddress.IsIPv4MappedToIPv6)
                {
                    ipAddress = remoteIpAddress.MapToIPv4().ToString();
                }
                else
                {
                    ipAddress = remoteIpAddress?.ToString();
                }
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }
             ResponseType responsetype = await replaceDocumentRepo.ReplaceDocument(replaceDocumentDto, ipAddress);
            // The repository result decides the status code, and the whole ResponseType object is
            // sent back as the body.
            return StatusCode(responsetype.StatusCode, responsetype);
            
        }
    }
}
