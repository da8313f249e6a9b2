/*
 * Produces random strings and random file names from a title and a file name.
 */
namespace e_signature_dotnet.Utils
{
    public interface IRandomStringGenerator
    {
        string RandomString();
        string GenerateRandomFileName(string title,string fileName);
    }
    
}
