/*
 * Declares file operations on Google Cloud Storage: signed URLs, uploads (form file, public and
 * base64), copying to a public bucket, and replacing, deleting and duplicating files. Uploads and
 * copies return FileUploadResponseType, while replace, delete and duplicate return a dynamic
 * ExpandoObject.
 */
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;
using System.Dynamic;

namespace e_signature_dotnet.src.Utils.GoogleStorage
{
    public interface IGoogleStorage
    {
        /// <summary>
        /// By default the URL lasts 30 minutes and targets the non-public bucket unless
        /// isPublicBucket is true.
        /// </summary>
        Task<string> GenerateSignedUrl(string fileName, int timeOutInMinutes = 30, bool isPublicBucket = false);
        /// <summary>
        /// contentType and expirationDate are optional, defaulting to null.
        /// </summary>
        Task<FileUploadResponseType> UploadFile(string path, IFormFile file, string fileName, string contentType = null, DateTime? expirationDate = null);
        Task<FileUploadResponseType> UploadPublicFile(string path, Microsoft.AspNetCore.Http.IFormFile file, string fileName, string contentType = null);
        /// <summary>
        /// Names a source bucket explicitly, and destinationFileName defaults to null.
        /// </summary>
        Task<FileUploadResponseType> CopyToPublicBucketAsync(string sourceBucketName, string sourceFileName, string destinationFileName = null, string contentType = null);


        Task<ExpandoObject> ReplaceFile(IFormFile file, string fileName);
        Task<ExpandoObject> DeleteFile(string fileName);
        /// <summary>
        /// Takes the file content as a base64 string instead of an IFormFile.
        /// </summary>
        Task<FileUploadResponseType> UploadBase64FileAsync(string path, string base64File, string fileName);

        Task<ExpandoObject> DuplicateFile(string sourceFile, string destinationFile);
    }
}
