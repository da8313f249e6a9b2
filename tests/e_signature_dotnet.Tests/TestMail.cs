namespace e_signature_dotnet.Tests;

// Reads the mails that the SMTP stand-in writes into .stubdata/mail/ of the repository.
public static class TestMail
{
    public static string Folder
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!System.IO.File.Exists(Path.Combine(dir.FullName, "e_signature_dotnet.csproj"))) dir = dir.Parent!;
            return Path.Combine(dir.FullName, ".stubdata", "mail");
        }
    }

    // The newest mail to the recipient, waiting up to ten seconds for it; null if none came.
    public static async Task<string?> WaitForAsync(string recipient, Func<string, bool>? match = null)
    {
        for (var i = 0; i < 50; i++)
        {
            var mail = Directory.Exists(Folder)
                ? Directory.GetFiles(Folder, $"*_{recipient}.eml").OrderByDescending(f => f)
                    .Select(System.IO.File.ReadAllText).FirstOrDefault(m => match == null || match(m))
                : null;
            if (mail != null) return mail;
            await Task.Delay(200);
        }
        return null;
    }
}
