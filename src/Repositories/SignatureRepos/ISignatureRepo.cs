/*
 * Stored signature images: create from an uploaded file, list, fetch one by id, and delete several
 * ids in one call.
 */
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Repositories.SignatureRepos;

public interface ISignatureRepo
{
    Task<ResponseType> CreateSignature(IFormFile image);
    Task<ResponseType> GetAllSignatures();
    Task<ResponseType> GeSignature(int id);
    Task<ResponseType> DeleteSignature(List<int> ids);
}
