/*
 * Maps a user id to that user's parent id, or returns the same id when no such user exists or the
 * user has no parent.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using Microsoft.EntityFrameworkCore;
namespace e_signature_dotnet.src.Services.Common
{
	public class ExtractParentService
	{
		private readonly DatabaseContext _context;
		public ExtractParentService(DatabaseContext context)
		{
			_context = context;
		}
		public async Task<int> GetParentIdAsync(int id)
		{
            var user = await _context.Users.FindAsync(id);
            // Only one level is followed: a parent that itself has a parent still yields the first
            // parent's id.
            return (user == null || user.ParentId == null) ? id : (int)user.ParentId;
        }
    }
}
