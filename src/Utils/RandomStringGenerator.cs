/*
 * Builds codes and file names: one method draws 16 characters from a cryptographic random source
 * in hyphenated groups, and the other stamps a title with the current UTC time.
 */
using System.Security.Cryptography;
using System.Text;

namespace e_signature_dotnet.Utils
{
    public class RandomStringGenerator : IRandomStringGenerator
    {
        public string RandomString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // Each character is drawn uniformly from the 36 letters and digits, which
                    // gives a shape like ABCD-1234-WXYZ-5678.
                    int randomIndex = RandomNumberGenerator.GetInt32(0, "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".Length);
                    stringBuilder.Append("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"[randomIndex]);
                }
                if (i < 3)
                {
                    stringBuilder.Append('-');
                }
            }

            return stringBuilder.ToString();
        }
        //generate with title and filename
       public string GenerateRandomFileName(string title, string fileName)
       {
        string fileExtension = Path.GetExtension(fileName);
        // The extension keeps its leading dot, or is empty when fileName has none.
        string randomFileName = title + "-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + fileExtension;
        return randomFileName;
       }
    }
}
