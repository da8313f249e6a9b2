/*
 * Declares create, list, update and delete operations for overlays, plus a lookup of overlay text
 * by file. Every member returns an MVC action result, so implementations produce HTTP responses
 * directly.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Overlay;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Services.OverlayServices
{
    public interface IOverlayServices
    {
        public Task<IActionResult> CreateOverlayAsync([FromBody] OverlayDto Overlay);

        public Task<ActionResult<IEnumerable<Overlay?>>> GetOverlaysAsync();

        /// <summary>
        /// Returns only strings for one file id, not Overlay entities.
        /// </summary>
        public Task<ActionResult<List<string>>> GetTextOverlaysTextByFileIdAsync(int fileId);

        public Task<ActionResult> UpdateOverlayAsync(int id, Overlay Document);

        public Task<IActionResult> DeleteOverlayAsync([FromBody] int id);
    }
}
