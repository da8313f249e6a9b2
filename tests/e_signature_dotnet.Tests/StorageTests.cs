using System.Net;
using System.Text;
using e_signature_dotnet.src.Services.GoogleCloudStorage;
using e_signature_dotnet.src.Utils.ConifgOptions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace e_signature_dotnet.Tests;

[Collection("app")]
public class StorageTests(AppFactory factory)
{
    [Fact]
    public async Task StoredFileIsSignedCopiedAndDeleted()
    {
        using var scope = factory.Services.CreateScope();
        var storage = scope.ServiceProvider.GetRequiredService<IGoogleCloudStorageService>();
        var bucket = scope.ServiceProvider.GetRequiredService<IOptions<GCSConfigOptions>>().Value.GoogleCloudStorageBucketName;
        var bytes = Encoding.UTF8.GetBytes("%PDF-1.4 test " + Guid.NewGuid());
        var name = $"tests/{Guid.NewGuid()}.pdf";
        var file = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "a.pdf") { Headers = new HeaderDictionary(), ContentType = "application/pdf" };
        using var http = new HttpClient();

        dynamic upload = await storage.UploadFileAsync(file, name);
        Assert.Equal(200, (int)upload.Status);
        Assert.Equal(bytes, await http.GetByteArrayAsync(await storage.GetSignedUrlAsync(name)));

        dynamic copy = await storage.CopyToPublicBucketAsync(bucket, name);
        Assert.Equal(200, (int)copy.Status);
        Assert.Equal(bytes, await http.GetByteArrayAsync((string)copy.Url));

        dynamic deleted = await storage.DeleteFileAsync(name);
        Assert.Equal(200, (int)deleted.Status);
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(await storage.GetSignedUrlAsync(name))).StatusCode);
        dynamic again = await storage.DeleteFileAsync(name);
        Assert.Equal(404, (int)again.Status);
    }
}
