/*
 * Object storage with two addressing styles: a bucket plus a file name, or a single path holding
 * both. Writes and removals return FileUploadResponseType, while GetObject is synchronous and
 * returns a string.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils.ObjectStorage;

namespace e_signature_dotnet.Utils.ObjectStorage;

public interface IObjectStorageService
{
    string GetObject(string filePath);
    Task<FileUploadResponseType> CreateObject(string bucketName, IFormFile file, string fileName, string type =null);
    Task<FileUploadResponseType> CreateObject(string filePathAndName, IFormFile file);
    Task<FileUploadResponseType> RemoveObject(string bucketName, string fileName);
    Task<FileUploadResponseType> RemoveBucket(string name);
    Task<FileUploadResponseType> RemoveObject(string filePathAndName);
}
