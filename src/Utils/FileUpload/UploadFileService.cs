using System;
using System.Threading.Tasks;
using e_signature_dotnet.src.Services.GoogleCloudStorage;
using Microsoft.AspNetCore.Http;

namespace e_signature_dotnet.Utils.FileUpload
{
    /// <summary>
    /// Keeps files in the same storage bucket as IGoogleCloudStorageService. FilePath from
    /// UploadFile is the object name ("path/name"), which callers store and later sign; GetFile
    /// gives a signed URL for it.
    /// </summary>
    public class UploadFileService : IUploadFileService
    {
        private readonly IGoogleCloudStorageService _cloudStorageService;

        public UploadFileService(IGoogleCloudStorageService cloudStorageService)
        {
            _cloudStorageService = cloudStorageService;
        }

        public async Task<FileUploadResponseType> UploadFile(string path, IFormFile file, string type = null)
        {
            FileUploadResponseType response = new FileUploadResponseType();
            if (file == null)
            {
                response.StatusCode = 400;
                response.Message = "No file was given.";
                return response;
            }

            // A random prefix keeps files of the same name apart, e.g. "files/3f2a...-contract.pdf".
            string objectName = path + "/" + Guid.NewGuid().ToString("N") + "-" + System.IO.Path.GetFileName(file.FileName);
            // "Create" marks a recorded video; otherwise type is the content type (or null).
            string? contentType = type == "Create" ? "video/webm" : type;

            dynamic uploaded = await _cloudStorageService.UploadFileAsync(file, objectName, contentType);
            response.StatusCode = uploaded.Status;
            response.Message = uploaded.Message;
            if (uploaded.Status == 200)
            {
                response.FilePath = objectName;
            }
            return response;
        }

        public async Task<FileUploadResponseType> GetFile(string filePath)
        {
            FileUploadResponseType response = new FileUploadResponseType();
            if (string.IsNullOrWhiteSpace(filePath))
            {
                response.StatusCode = 400;
                response.Message = "No file path was given.";
                return response;
            }

            response.FilePath = await _cloudStorageService.GetSignedUrlAsync(filePath);
            if (response.FilePath == "")
            {
                response.StatusCode = 500;
                response.Message = "Could not sign a URL for the file.";
            }
            return response;
        }

        public async Task<FileUploadResponseType> RemoveFile(string filePath)
        {
            FileUploadResponseType response = new FileUploadResponseType();
            dynamic removed = await _cloudStorageService.DeleteFileAsync(filePath);
            response.StatusCode = removed.Status;
            response.Message = removed.Message;
            response.FilePath = filePath;
            return response;
        }
    }
}
