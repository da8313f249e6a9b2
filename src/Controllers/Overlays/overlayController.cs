/*
 * Exposes overlay endpoints under api for authenticated callers: listing all overlays, listing the
 * text of the overlays on one file, and creating, updating and deleting a single overlay. Each
 * action awaits the matching IOverlayServices method and returns its result unchanged, so status
 * codes and response bodies are decided there. Unlike the notification endpoints, no user claim is
 * read or passed on.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.Services.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Overlay;
using e_signature_dotnet.src.Services.OverlayServices;


namespace e_signature_dotnet.src.Controllers.Overlays
{

    [Route("api")]
    [ApiController]
    [Authorize]
    public class overlayController : ControllerBase
    {
        private readonly DatabaseContext _context;
        private readonly IDocuments documents;

        private readonly IConfiguration _configuration;

        private readonly IOverlayServices _OverlayServices;

        public overlayController(DatabaseContext context, IDocuments _documents,
            IConfiguration configuration, IOverlayServices OverlayServices)

        {
            _context = context;
            _configuration = configuration; documents = _documents;
            _OverlayServices = OverlayServices;
        }
        [HttpGet("overlays")]
        public async Task<ActionResult<IEnumerable<Overlay>>> GetOverlays()
        {
            var result = await _OverlayServices.GetOverlaysAsync();
            return result;

        }

         /// <summary>
         /// fileId has no binding attribute or route placeholder, so it is read from the query
         /// string, as in ?fileId=7.
         /// </summary>
         [HttpGet("overlays-text-by-file-id")]
        public async Task<ActionResult<List<string>>> GetTextOverlaysTextByFileIdAsync(int fileId)
        {
            var result = await _OverlayServices.GetTextOverlaysTextByFileIdAsync(fileId);
            return result;

        }

        /// <summary>
        /// id is read from the query string, as in DELETE api/overlay?id=3, not from the route.
        /// </summary>
        [HttpDelete("overlay")]
        public async Task<IActionResult> Deleteoverlay(int id)
        {
            var result = await _OverlayServices.DeleteOverlayAsync(id);

            return result;
        }

        /// <summary>
        /// id binds from the query string, while overlay, a complex type, is bound from the request
        /// body by ApiController inference.
        /// </summary>
        [HttpPut("overlays")]
        public async Task<IActionResult> UpdateOverlays(int id, Overlay overlay)
        {
            var result = await _OverlayServices.UpdateOverlayAsync(id, overlay);

            return result;
        }

        [HttpPost("overlays")]
        public async Task<IActionResult> CreateOverlayAsync([FromBody] OverlayDto OverlayDto)
        {
            var result = await _OverlayServices.CreateOverlayAsync(OverlayDto);
            return result;
        }


    }



}
