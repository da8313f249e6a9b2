/*
 * Declares signature image operations: upload from a form file, list, single lookup and bulk
 * delete by ids, each returning ResponseType.
 */
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http;

namespace e_signature_dotnet.src.Services.SignatureServices
{
    public interface ISignatureService
    {
        public Task<ResponseType> CreateSignature(IFormFile image);
        public Task<ResponseType> GetAllSignatures();
        public Task<ResponseType> GeSignature(int id);
        public Task<ResponseType> DeleteSignature(List<int> ids);
    }
}
