/*
 * File storage contract: upload an IFormFile under a path, or fetch or delete by path. The
 * optional type defaults to null.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace e_signature_dotnet.Utils.FileUpload
{
    public interface IUploadFileService
    {
         Task<FileUploadResponseType> UploadFile(string path,IFormFile file,string type = null);
         Task<FileUploadResponseType> GetFile(string filePath);
         Task<FileUploadResponseType> RemoveFile(string filePath);
    }
}
