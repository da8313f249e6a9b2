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
            // scheme's default).
            var template = UrlSigner.RequestTemplate.FromBucket(bucket).WithObjectName(fileNameToRead).WithHttpMethod(HttpMethod.Get);
            var signOptions = UrlSigner.Options.FromDuration(TimeSpan.FromMinutes(timeOutInMinutes))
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
        dynamic result = new ExpandoObject();
        try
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

            result.Status = 200;
            result.Url = PublicUrl(_publicBucketName, destination);
            result.Message = "File copied to public bucket successfully.";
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

    public async Task<ExpandoObject> DeleteFileAsync(string fileNameToDelete)
    {
        dynamic result = new ExpandoObject();
        try
        {
            await _storageClient.DeleteObjectAsync(_bucketName, fileNameToDelete);
            result.Status = 200;
            result.Message = "File deleted successfully.";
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

    public async Task<ExpandoObject> UploadBase64FileAsync(string base64String, string fileNameToSave)
    {
        dynamic result = new ExpandoObject();
        try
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

            result.Status = 200;
            result.Url = fileNameToSave;
            result.Message = "File uploaded successfully.";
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

    public async Task<ExpandoObject> DuplicateFileAsync(string sourceFileName, string destinationFileName)
    {
        dynamic result = new ExpandoObject();
        try
        {
            await _storageClient.CopyObjectAsync(_bucketName, sourceFileName, _bucketName, destinationFileName);
            result.Status = 200;
            result.Url = destinationFileName;
            result.Message = "File duplicated successfully.";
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

    private async Task<ExpandoObject> UploadAsync(bool isPublicBucket, IFormFile fileToUpload, string fileNameToSave, string? contentType)
    {
        dynamic result = new ExpandoObject();
        try
        {
            // Only a real MIME type is taken from the caller; anything else falls back to the
            // file's own type.
            string type = contentType != null && contentType.Contains('/') ? contentType
                : string.IsNullOrEmpty(fileToUpload.ContentType) ? "application/octet-stream" : fileToUpload.ContentType;
            string bucket = isPublicBucket ? _publicBucketName : _bucketName;
            using var stream = fileToUpload.OpenReadStream();
            await _storageClient.UploadObjectAsync(bucket, fileNameToSave, type, stream);

            result.Status = 200;
            result.Url = isPublicBucket ? PublicUrl(bucket, fileNameToSave) : fileNameToSave;
            result.Message = "File uploaded successfully.";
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
