using System.Dynamic;
using e_signature_dotnet.src.Utils.ConifgOptions;
using Google;
using Google.Cloud.Storage.V1;
using Microsoft.Extensions.Options;

namespace e_signature_dotnet.src.Services.GoogleCloudStorage;

/// <summary>
/// Stores files in Google Cloud Storage. Every result is an ExpandoObject with Status (int),
/// Message and, on success, Url: the object name for the private bucket (callers keep it and sign
/// it later), the public object URL for the public bucket.
/// </summary>
public class GoogleCloudStorageService : IGoogleCloudStorageService
{
    private readonly GCSConfigOptions _options;
    private readonly StorageClient _storageClient;
    private readonly UrlSigner _urlSigner;
    private readonly string _bucketName;
    private readonly string _publicBucketName;
    private readonly Uri _objectUrlBase;

    public GoogleCloudStorageService(IOptions<GCSConfigOptions> options, IHostEnvironment environment)
    {
        _options = options.Value;
        // A relative key path is taken from the content root, e.g. ".stubdata/gcs/key.json".
        string credentialFile = Path.Combine(environment.ContentRootPath, _options.CredentialFile ?? "");
        _bucketName = _options.GoogleCloudStorageBucketName ?? "";
        _publicBucketName = _options.GoogleCloudStoragePublicBucketName ?? "";
        _objectUrlBase = new Uri(_options.ObjectUrlBase);

        StorageClientBuilder builder = new StorageClientBuilder { CredentialsPath = credentialFile };
        if (!string.IsNullOrWhiteSpace(_options.BaseUri))
        {
            builder.BaseUri = _options.BaseUri;
        }
        _storageClient = builder.Build();

        _urlSigner = UrlSigner.FromCredentialFile(credentialFile);
    }

    public async Task<string> GetSignedUrlAsync(string fileNameToRead, int timeOutInMinutes = 30, bool isPublicBucket = false)
    {
        try
        {
            string bucket = isPublicBucket ? _publicBucketName : _bucketName;
            // V4 signed GET on the configured scheme, host and port (port only when it is not the
            // scheme's default). V4 URLs last at most seven days: a longer lifetime is cut to that.
            var template = UrlSigner.RequestTemplate.FromBucket(bucket).WithObjectName(fileNameToRead).WithHttpMethod(HttpMethod.Get);
            var signOptions = UrlSigner.Options.FromDuration(TimeSpan.FromMinutes(Math.Min(timeOutInMinutes, 7 * 24 * 60)))
                .WithSigningVersion(SigningVersion.V4)
                .WithScheme(_objectUrlBase.Scheme)
                .WithHost(_objectUrlBase.Host)
                .WithPort(_objectUrlBase.IsDefaultPort ? null : _objectUrlBase.Port);
            return await _urlSigner.SignAsync(template, signOptions);
        }
        catch (Exception)
        {
            return "";
        }
    }

    public async Task<ExpandoObject> UploadFileAsync(IFormFile fileToUpload, string fileNameToSave, string? contentType = null)
    {
        return await UploadAsync(false, fileToUpload, fileNameToSave, contentType);
    }

    public async Task<ExpandoObject> UploadPublicFileAsync(IFormFile fileToUpload, string fileNameToSave, string? contentType = null)
    {
        return await UploadAsync(true, fileToUpload, fileNameToSave, contentType);
    }

    public async Task<ExpandoObject> CopyToPublicBucketAsync(string sourceBucketName, string sourceFileName, string? destinationFileName = null, string? contentType = null)
    {
        return await ResultOf(async () =>
        {
            string destination = string.IsNullOrEmpty(destinationFileName) ? sourceFileName : destinationFileName;
            var copied = await _storageClient.CopyObjectAsync(sourceBucketName, sourceFileName, _publicBucketName, destination);
            if (!string.IsNullOrEmpty(contentType) && copied.ContentType != contentType)
            {
                await _storageClient.PatchObjectAsync(new Google.Apis.Storage.v1.Data.Object
                {
                    Bucket = _publicBucketName,
                    Name = destination,
                    ContentType = contentType
                });
            }
            return (PublicUrl(_publicBucketName, destination), "File copied to public bucket successfully.");
        });
    }

    public async Task<ExpandoObject> DeleteFileAsync(string fileNameToDelete)
    {
        return await ResultOf(async () =>
        {
            await _storageClient.DeleteObjectAsync(_bucketName, fileNameToDelete);
            return (null, "File deleted successfully.");
        });
    }

    public async Task<ExpandoObject> UploadBase64FileAsync(string base64String, string fileNameToSave)
    {
        return await ResultOf(async () =>
        {
            // A data URL ("data:image/png;base64,....") gives its content type; plain base64 has none.
            string? contentType = null;
            int comma = base64String.IndexOf(',');
            if (base64String.StartsWith("data:") && comma > 0)
            {
                contentType = base64String.Substring(5, comma - 5).Replace(";base64", "");
                base64String = base64String.Substring(comma + 1);
            }
            byte[] bytes = Convert.FromBase64String(base64String);
            using var stream = new MemoryStream(bytes);
            await _storageClient.UploadObjectAsync(_bucketName, fileNameToSave, string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType, stream);
            return (fileNameToSave, "File uploaded successfully.");
        });
    }

    public async Task<ExpandoObject> DuplicateFileAsync(string sourceFileName, string destinationFileName)
    {
        return await ResultOf(async () =>
        {
            await _storageClient.CopyObjectAsync(_bucketName, sourceFileName, _bucketName, destinationFileName);
            return (destinationFileName, "File duplicated successfully.");
        });
    }

    private async Task<ExpandoObject> UploadAsync(bool isPublicBucket, IFormFile fileToUpload, string fileNameToSave, string? contentType)
    {
        return await ResultOf(async () =>
        {
            // Only a real MIME type is taken from the caller; anything else falls back to the
            // file's own type.
            string type = contentType != null && contentType.Contains('/') ? contentType
                : string.IsNullOrEmpty(fileToUpload.ContentType) ? "application/octet-stream" : fileToUpload.ContentType;
            string bucket = isPublicBucket ? _publicBucketName : _bucketName;
            using var stream = fileToUpload.OpenReadStream();
            await _storageClient.UploadObjectAsync(bucket, fileNameToSave, type, stream);
            return (isPublicBucket ? PublicUrl(bucket, fileNameToSave) : fileNameToSave, "File uploaded successfully.");
        });
    }

    // Runs one storage call: Status 200 with its Url (if any) and Message, else the error's HTTP
    // status (500 when it has none) and message.
    private static async Task<ExpandoObject> ResultOf(Func<Task<(string? Url, string Message)>> call)
    {
        dynamic result = new ExpandoObject();
        try
        {
            var (url, message) = await call();
            result.Status = 200;
            if (url != null)
            {
                result.Url = url;
            }
            result.Message = message;
        }
        catch (GoogleApiException ex)
        {
            result.Status = (int)ex.HttpStatusCode;
            result.Message = ex.Message;
        }
        catch (Exception ex)
        {
            result.Status = 500;
            result.Message = ex.Message;
        }
        return result;
    }

    // Public object URL, e.g. https://storage.googleapis.com/bucket/path/name.png.
    private string PublicUrl(string bucket, string objectName)
    {
        string path = string.Join("/", objectName.Split('/').Select(Uri.EscapeDataString));
        return _objectUrlBase.GetLeftPart(UriPartial.Authority) + "/" + bucket + "/" + path;
    }
}
