/*
 * Exposes file endpoints under the api route to callers in the User or User Staff role. Each
 * action passes its bound input to the injected file service and returns that service's result, so
 * upload, replacement, update, reindexing, listing, lookup and deletion are all decided in the
 * service.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.Services.Documents;
using e_signature_dotnet.src.Services.FileServices;
using Amazon.S3.Model;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using e_signature_dotnet.src.DTO.FileDtos;

namespace e_signature_dotnet.src.Controllers.file {
    [Route("api")]
    [ApiController]
    [Authorize(Roles = "User,User Staff")]
    public class FileController(DatabaseContext context, IDocuments _documents, Microsoft.Extensions.Configuration.IConfiguration configuration, IFileServices FileServices) : ControllerBase {
        private readonly DatabaseContext _context = context;
        private readonly IDocuments documents = _documents;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration = configuration;
        private readonly IFileServices _FileServices = FileServices;

        /// <summary>
        /// Allows request bodies up to 524288000 bytes (500 MiB) so that large multipart uploads
        /// can reach this action.
        /// </summary>
        [RequestSizeLimit(524288000)]
        [HttpPost("file")]
        public async Task<IActionResult> AddFile([FromForm] AddfileDto FileDto) {
            var Result = await _FileServices.CreateFilesAsync(FileDto);
            return Result;
        }
        [RequestSizeLimit(524288000)]
        [HttpPost("files/replace-file")]
        public async Task<object> ReplaceFile([FromForm] ReplaceFileDto dto) {
            var response = await _FileServices.ReplaceFile(dto);
            // The status code carried inside the service response becomes the HTTP status, and the
            // whole response object is sent as the body.
            return StatusCode(response.StatusCode, response);
        }

        [HttpPut("file")]
        public async Task<IActionResult> UpdateFile(int id, e_signature_dotnet.Models.File overlay) {
            var result = await _FileServices.UpdateFileAsync(id, overlay);
            return result;
        }
        [HttpPost("update-file-indexing")]
        public async Task<object> UpdateFileIndexing(List<UpdateFileIndexingDto> updateFileIndexDto) {
            var response = await _FileServices.UpdateFileIndexing(updateFileIndexDto);
            return StatusCode(response.StatusCode, response);
        }

        [HttpGet("file")]
        public async Task<ActionResult<IEnumerable<e_signature_dotnet.Models.File>>> GetFile() {
            var result = await _FileServices.GetFileAsync();
            return result;
        }
        [HttpGet("file/{id}")]
        public async Task<ActionResult<e_signature_dotnet.Models.File>> GetFileId(int id) {
            var result = await _FileServices.GetFileIdAsync(id);
            return result;
        }
        [HttpDelete("file")]
        public async Task<IActionResult> Deletefile(int id) {
            var result = await _FileServices.DeleteFileAsync(id);
            return result;
        }
    }
}
