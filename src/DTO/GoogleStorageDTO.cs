/*
 * Form-bound model that pairs a name, an age and an uploaded Photo file with the URL and file name
 * recorded once the file is saved.
 */
using Microsoft.AspNetCore.Http;

namespace e_signature_dotnet.src.DTO
{
    public class GoogleStorageDTO
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public IFormFile Photo { get; set; }
        public string SavedUrl { get; set; }
        public string SavedFileName { get; set; }
    }
}
