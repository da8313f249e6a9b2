/*
 * Drives bulk sending from templates: reading a template's roles, downloading a sample
 * spreadsheet, uploading filled data, and finalizing with the caller's IP address. Each action
 * delegates to the bulk template repository, whose result carries a StatusCode mirrored onto the
 * HTTP response. The sample-sheet action turns the repository's workbook into an .xlsx download,
 * and finalize resolves the client address from the connection before passing it on.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime;
using System.Text.Json;
using ClosedXML.Excel;
using e_signature_dotnet.src.DTO.BulkTemplateDto;
using e_signature_dotnet.DTO.BulkTemplateDto;
using e_signature_dotnet.src.Repositories.BulkTemplatesRepositories;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers.BulkTemplates
{
    [Authorize]
    [Route("api/bulk-templates")]
    [ApiController]
    public class BulkTemplateController : ControllerBase
    {
        private readonly IBulkTemplateRepo _bulkTemplateRepo;

        public BulkTemplateController(IBulkTemplateRepo bulkTemplateRepo)
        {
            _bulkTemplateRepo = bulkTemplateRepo;
        }


        [HttpGet("roles/{templateId}")]
        public async Task<object> GetTemplateRoles([Required] int templateId)
        {
            var result = await _bulkTemplateRepo.GetTemplateRoles(templateId);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("download-sample-sheet/{templateId}")]
        public async Task<IActionResult> DownloadSampleSheet([Required] int templateId)
        {
            try
            {
                var result = await _bulkTemplateRepo.DownloadSampleSheet(templateId);
                // Only a 200 result goes on to file generation; any other status is returned with
                // the repository's own body.
                if (result?.StatusCode != 200)
                    return StatusCode(result.StatusCode, result);

                // On success Data is expected to hold an XLWorkbook; a different type makes the
                // cast throw, which the catch turns into a 500.
                var workbook = (XLWorkbook?)result?.Data;
                using (MemoryStream data = new MemoryStream())
                {
                    // The workbook is written into memory and copied out with ToArray before the
                    // using block disposes the stream.
                    workbook?.SaveAs(data);
                    return File(data.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "example.xlsx");
                }
            }
            catch (Exception e)
            {
                var errRes = new ResponseType
                {
                    StatusCode = 500,
                    Message = e.Message,
                };
                // Unlike the success path, errors here are sent with a real 500 status and the
                // exception message.
                return StatusCode(500, errRes);
            }
        }

        /// <summary>
        /// 524288000 bytes is 500 × 1024 × 1024, i.e. 500 MiB, lifting the request body limit for
        /// large uploads.
        /// </summary>
        [RequestSizeLimit(524288000)]
        [HttpPost("process-data")]
        public async Task<object> ProcessFile([FromForm] ProcessFileDto processFileDto)
        {
            // ProcessFile is called without await, so its result is used directly.
            var responseData = _bulkTemplateRepo.ProcessFile(processFileDto);
            return StatusCode(responseData.StatusCode, responseData);
        }

        [RequestSizeLimit(524288000)]
        [HttpPost("finalize")]
        public async Task<object> ProcessTemplates(ProcessTemplateDto processTemplateDto)
        {
            // Extract the client's IP address from the request headers
            string? ipAddress = GetClientIpAddress();

            // These fallbacks read the same RemoteIpAddress again and only change anything when
            // the helper produced an empty string.
            if (string.IsNullOrEmpty(ipAddress))
            {
                var remoteIp = HttpContext.Connection.RemoteIpAddress;
                if (remoteIp != null && remoteIp.IsIPv4MappedToIPv6)
                {
                    ipAddress = remoteIp.MapToIPv4().ToString();
                }
                else
                {
                    ipAddress = remoteIp?.ToString();
                }
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = HttpContext.Connection.RemoteIpAddress.ToString();
            }

            // The resolved address is sent to the repository alongside the template data.
            var responseData = await _bulkTemplateRepo.ProcessTemplates(processTemplateDto, ipAddress);
            return StatusCode(responseData.StatusCode, responseData);
        }

        /// <summary>
        /// Resolves the remote address from the connection, converting an IPv4-mapped IPv6 address
        /// to plain IPv4 text before a final prefix strip.
        /// </summary>
        private string? GetClientIpAddress()
        {
            // Take the client's IP address from the connection rather than request headers
            string? ipAddress;

            // Use the connection's remote IP
            var remoteIp = HttpContext.Connection.RemoteIpAddress;
            if (remoteIp != null && remoteIp.IsIPv4MappedToIPv6)
            {
                // Convert IPv6-mapped IPv4 address to IPv4 address
                ipAddress = remoteIp.MapToIPv4().ToString();
            }
            else
            {
                // Use RemoteIpAddress directly if not IPv4-mapped IPv6 address
                ipAddress = remoteIp?.ToString();
            }

            // Remove IPv6-mapped prefix from the IP address if present
            ipAddress = RemoveIPv6MappedPrefix(ipAddress);

            return ipAddress;
        }

        /// <summary>
        /// Strips the 7-character "::ffff:" prefix, so Substring(7) keeps only the IPv4 part of a
        /// textual mapped address.
        /// </summary>
        private string? RemoveIPv6MappedPrefix(string? ipAddress)
        {
            // Check if the IP address starts with "::ffff:" (IPv6-mapped IPv4 address prefix)
            if (ipAddress.StartsWith("::ffff:"))
            {
                // Remove the prefix
                ipAddress = ipAddress.Substring(7);
            }
            return ipAddress;
        }
    }
}
