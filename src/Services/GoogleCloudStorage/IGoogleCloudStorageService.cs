/*
 * Cloud storage over buckets: uploads from form files or base64, copying to the public bucket,
 * duplicating, deleting and signed URLs. Results other than the URL come back as ExpandoObject, so
 * callers read fields by name without compile-time checks.
 */
using System.Dynamic;

namespace e_signature_dotnet.src.Services.GoogleCloudStorage;

public interface IGoogleCloudStorageService
{
    /// <summary>
    /// Defaults give a 30-minute URL on the private bucket; pass isPublicBucket true for the public
    /// one.
    /// </summary>
    Task<string> GetSignedUrlAsync(string fileNameToRead, int timeOutInMinutes = 30, bool isPublicBucket = false);
    Task<ExpandoObject> UploadFileAsync(IFormFile fileToUpload, string fileNameToSave, string? contentType = null);
    Task<ExpandoObject> UploadPublicFileAsync(IFormFile fileToUpload, string fileNameToSave, string? contentType = null);
    /// <summary>
    /// Only the source side names a bucket; the destination name and content type are optional.
    /// </summary>
    Task<ExpandoObject> CopyToPublicBucketAsync(string sourceBucketName, string sourceFileName, string? destinationFileName = null, string? contentType = null);
    Task<ExpandoObject> DeleteFileAsync(string fileNameToDelete);
    Task<ExpandoObject> UploadBase64FileAsync(string base64String, string fileNameToSave);
    Task<ExpandoObject> DuplicateFileAsync(string sourceFileName, string destinationFileName);
}
