/*
 * Creates, reads, updates and deletes overlay records, each tied to a file by FileId and to a page
 * by PageNo. The class derives from ControllerBase to build HTTP results such as Ok, NotFound,
 * BadRequest and NoContent. Create, update and delete save their change before returning. An
 * update replaces a whole overlay record, and its Id must match the given id.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Overlay;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.OverlayServices
{
    public class OverlayServices : ControllerBase, IOverlayServices
    {
        private readonly DatabaseContext dbContext;
        private readonly IConfiguration _configuration;

        public OverlayServices(DatabaseContext _dbContext, IConfiguration configuration)
        {
            dbContext = _dbContext;
            _configuration = configuration;
        }

        // create overlaysDb record in db
        public async Task<IActionResult> CreateOverlayAsync([FromBody] OverlayDto overlay)
        {
            // The DTO is copied field by field; OverlayText is not among the copied fields.
            var overlayModel = new Overlay
            {
                PositionX = overlay.PositionX,
                PositionY = overlay.PositionY,
                Height = overlay.Height,
                Width = overlay.Width,
                PageNo = overlay.PageNo,
                OverlayType = overlay.OverlayType,
                TextDescription = overlay.TextDescription,
                IsChecked = overlay.IsChecked,
                FileId = overlay.FileId

            };
            await dbContext.Overlays.AddAsync(overlayModel);
            await dbContext.SaveChangesAsync();

            return Ok(new { message = "Overlay added successfully" });
        }

        // Method to get all records of Overlay
        public async Task<ActionResult<IEnumerable<Overlay>>> GetOverlaysAsync()
        {
            // There is no filter or paging, so the result grows with the whole table across all
            // files. The list converts implicitly into the ActionResult.
            var records = await dbContext.Overlays.ToListAsync(); // Fetch all records
            return records;  // Return the records as an ActionResult
        }

        public async Task<ActionResult<List<string>>> GetTextOverlaysTextByFileIdAsync(int fileId)
        {

            // Returns only text-type overlays of this file whose OverlayText is set. A file with
            // none gives an empty list, not a 404.
            var texts = await dbContext.Overlays
                .Where(x => x.FileId == fileId && x.OverlayType == Configurations.Enums.OverlayTypes.IsText && x.OverlayText != null)
                .Select(x => x.OverlayText)
                .ToListAsync();
            return texts;
        }


        /// <summary>
        /// Method to Update The Overlay Positions.
        /// </summary>
        /// <param name="id">Overlay ID</param>
        /// <param name="overlay">New Overlay Coordinates</param>
        /// <returns>Success if exists otherwise Message.</returns>
        public async Task<ActionResult> UpdateOverlayAsync(int id, Overlay overlay)
        {
            // The id passed in must equal the body's Id, otherwise the result is 400 and nothing
            // is saved.
            if (id != overlay.Id)
            {
                return BadRequest();
            }

            // Marking the detached entity as Modified makes the save write every column from the
            // request body, so omitted fields are stored as their default values.
            dbContext.Entry(overlay).State = EntityState.Modified;

            try
            {
                await dbContext.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception with no matching row means the overlay does not exist,
                // reported as 404; any other case rethrows to the caller.
                if (!OverlayExists(id))
                {
                    return NotFound(new { message = "No such overlay found" });
                }
                throw;
            }

            return NoContent();
        }

        private bool OverlayExists(int id)
        {
            return dbContext.Overlays.Any(o => o.Id == id);
        }


        /// <summary>
        /// Method to delete the overlay from DB.
        /// </summary>
        /// <param name="id">id of the overlay we want to delete.</param>
        /// <returns>Returns Confirmation or Error message</returns>
        public async Task<IActionResult> DeleteOverlayAsync([FromBody] int id)
        {
            // The lookup and save run synchronously; a missing id returns 404 before anything is
            // removed.
            var overlay = dbContext.Overlays
              .FirstOrDefault(x => x.Id == id);
            if (overlay == null)
            {
                return NotFound(new { message = "No such overlay found" });
            }
            dbContext.Overlays.Remove(overlay);
            dbContext.SaveChanges();
            return Ok(new { message = "Overlay deleted successfully" });
        }

    }
}
