/*
 * Wraps an injected cloud storage service behind a simpler API for signed URLs, uploads, copying
 * to a public bucket, replacing, deleting and duplicating files. Each method awaits one or more
 * service calls and reads Status, Url or Message off the dynamically typed reply at run time, so a
 * reply lacking a member throws only when that member is read. The upload methods build the object
 * name as path + "/" + fileName before calling the service. Results come back either as a
 * FileUploadResponseType or as an ExpandoObject carrying Status, Message and Url. ReplaceFile
 * chains calls: it backs up the old file, deletes it, uploads the new one, then restores or
 * removes the backup.
 */
using e_signature_dotnet.src.Services.GoogleCloudStorage;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http;
using System;
using System.Dynamic;
using System.Threading.Tasks;

namespace e_signature_dotnet.src.Utils.GoogleStorage
{
    public class GoogleStorage : IGoogleStorage
    {

        /// <summary>
        /// The only state, set once in the constructor and shared by every method.
        /// </summary>
        private readonly IGoogleCloudStorageService _cloudStorageService;

        public GoogleStorage(IGoogleCloudStorageService googleCloudStorageService)
        {
            _cloudStorageService = googleCloudStorageService;
        }

        public async Task<string> GenerateSignedUrl(string fileName, int timeOutInMinutes = 30, bool isPublicBucket = false)
        {
            string signedUrl = "";
            // Null, empty or whitespace names skip the service call and return an empty string
            // instead of a URL.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                signedUrl = await _cloudStorageService.GetSignedUrlAsync(fileName, timeOutInMinutes, isPublicBucket);
            }
            return signedUrl;
        }

        public async Task<FileUploadResponseType> UploadFile(string path, IFormFile file, string fileName, string? contentType = null, DateTime? expirationDate = null)
        {
            FileUploadResponseType result = new FileUploadResponseType();

            if (file != null)
            {
                // Example: path "docs" and fileName "a.pdf" give "docs/a.pdf"; an empty path gives
                // "/a.pdf".
                fileName = path + "/" + fileName;
                dynamic uploadFile = await _cloudStorageService.UploadFileAsync(file, fileName, contentType);
                // FilePath is set only when the service reports 200.
                if (uploadFile.Status == 200)
                {
                    result.FilePath = uploadFile.Url;
                }

                // StatusCode is 200 whenever a file was given, whatever status the upload reply
                // carried; only FilePath reflects the upload's outcome.
                result.StatusCode = 200;
            }
            else
            {
                // A null file gives 500 without calling the service.
                result.StatusCode = 500;
            }
            return result;
        }


        /// <summary>
        /// UPLOAD PUBLIC FILE
        /// </summary>
        /// <param name="path"></param>
        /// <param name="file"></param>
        /// <param name="fileName"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public async Task<FileUploadResponseType> UploadPublicFile(string path, IFormFile file, string fileName, string? contentType = null)
        {
            FileUploadResponseType result = new FileUploadResponseType();

            if (file != null)
            {
                fileName = path + "/" + fileName;
                dynamic uploadFile = await _cloudStorageService.UploadPublicFileAsync(file, fileName, contentType);
                // Same rule as UploadFile: FilePath only on a 200 reply, StatusCode 200 for any
                // non-null file.
                if (uploadFile.Status == 200)
                {
                    result.FilePath = uploadFile.Url;
                }

                result.StatusCode = 200;
            }
            else
            {
                result.StatusCode = 500;
            }
            return result;
        }

        /// <summary>
        /// COPY TO PUBLIC BUCKET
        /// </summary>
        /// <param name="sourceBucketName"></param>
        /// <param name="sourceFileName"></param>
        /// <param name="destinationFileName"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public async Task<FileUploadResponseType> CopyToPublicBucketAsync(string sourceBucketName, string sourceFileName, string destinationFileName = null, string contentType = null)
        {
            FileUploadResponseType result = new FileUploadResponseType();
            dynamic uploadFile = await _cloudStorageService.CopyToPublicBucketAsync(sourceBucketName, sourceFileName, destinationFileName, contentType);
            if (uploadFile.Status == 200)
            {
                result.FilePath = uploadFile.Url;
            }

            // Unlike the upload methods, the service's own status is passed through unchanged.
            result.StatusCode = uploadFile.Status;

            return result;
        }

        public async Task<FileUploadResponseType> UploadBase64FileAsync(string path, string base64File, string fileName)
        {
            FileUploadResponseType result = new FileUploadResponseType();

            // Only the exact empty string is rejected with 400; a null string is not equal to ""
            // and reaches the service.
            if (base64File != "")
            {
                fileName = path + "/" + fileName;
                dynamic uploadFile = await _cloudStorageService.UploadBase64FileAsync(base64File, fileName);
                if (uploadFile.Status == 200)
                {
                    result.FilePath = uploadFile.Url;
                }

                result.StatusCode = 200;
            }
            else
            {
                result.StatusCode = 400;
            }
            return result;
        }

        public async Task<ExpandoObject> ReplaceFile(IFormFile file, string fileName)
        {
            dynamic result = new ExpandoObject();
            if (file != null)
            {
                string backupName = null;
                if (!string.IsNullOrEmpty(fileName))
                {
                    // The backup name is fileName, a dot, then a GUID as 32 hex digits without
                    // hyphens, so it sits beside the original.
                    backupName = fileName + "." + Guid.NewGuid().ToString("N");
                    dynamic backup = await _cloudStorageService.DuplicateFileAsync(fileName, backupName);
                    // If the copy failed, backupName is cleared so no restore or cleanup is tried
                    // later; the delete below still runs.
                    if (backup.Status != 200)
                    {
                        backupName = null;
                    }
                    await _cloudStorageService.DeleteFileAsync(fileName);
                }
                // FileName is set before the upload, so it appears in both the success and the
                // upload-failure result.
                result.FileName = fileName;

                // Uploads under the unchanged name, with no path prefix and no content type.
                dynamic uploadFile = await _cloudStorageService.UploadFileAsync(file, fileName, null);
                if (uploadFile.Status != 200)
                {
                    // On a failed upload the backup is copied back to the original name and then
                    // removed, bringing back the earlier object.
                    if (backupName != null)
                    {
                        await _cloudStorageService.DuplicateFileAsync(backupName, fileName);
                        await _cloudStorageService.DeleteFileAsync(backupName);
                    }
                    result.Status = 400;
                    result.Message = uploadFile.Message;

                    return result;
                }

                // After a successful upload the backup copy is deleted.
                if (backupName != null)
                {
                    await _cloudStorageService.DeleteFileAsync(backupName);
                }
                result.Url = uploadFile.Url;
                result.Status = 200;
            }
            else
            {
                // A null file sets only Status 400, with no FileName or Message.
                result.Status = 400;
            }

            return result;
        }

        public async Task<ExpandoObject> DeleteFile(string fileName)
        {
            dynamic result = new ExpandoObject();
            // The delete call's reply is not read, so Status 200 and the success message are
            // returned regardless.
            await _cloudStorageService.DeleteFileAsync(fileName);
            result.Status = 200;
            result.Message = "File removed successfully!";

            return result;
        }

        public async Task<ExpandoObject> DuplicateFile(string sourceFile, string destinationFile)
        {
            dynamic result = new ExpandoObject();
            dynamic copiedFile = await _cloudStorageService.DuplicateFileAsync(sourceFile, destinationFile);
            // A non-200 status and its message are passed through from the service.
            if (copiedFile.Status != 200)
            {
                result.Status = copiedFile.Status;
                result.Message = copiedFile.Message;

                return result;
            }

            result.Status = 200;
            result.Message = "File duplicated successfully.";

            return result;
        }
    }
}
