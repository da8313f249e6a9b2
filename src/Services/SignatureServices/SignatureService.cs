/*
 * Passes each signature operation straight to the repository supplied through the constructor,
 * awaiting the call and returning its ResponseType unchanged. It adds no checks or logic of its
 * own. Creation takes an uploaded image file, reads fetch every signature or one by integer id,
 * and deletion takes a list of ids in one call.
 */
using e_signature_dotnet.src.Repositories.SignatureRepos;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace e_signature_dotnet.src.Services.SignatureServices
{
    public class SignatureService:ISignatureService
    {
        private readonly ISignatureRepo _signatureRepo;

        public SignatureService(ISignatureRepo signatureRepo)
        {
            _signatureRepo = signatureRepo;
        }

        public async Task<ResponseType> CreateSignature(IFormFile image)
        {
            var createSig=await _signatureRepo.CreateSignature(image);
            return createSig;
        }

        public async Task<ResponseType> GetAllSignatures()
        {
            var getSigns=await _signatureRepo.GetAllSignatures();
            return getSigns;
        }

        /// <summary>
        /// The method name matches the repository's GeSignature, so renaming one means renaming
        /// both.
        /// </summary>
        public async Task<ResponseType> GeSignature(int id)
        {
            var getSignature=await _signatureRepo.GeSignature(id);
            return getSignature;
        }

        public async Task<ResponseType> DeleteSignature(List<int> ids)
        {
            var deleteSig=await _signatureRepo.DeleteSignature(ids);
            return deleteSig;
        }
    }
}
