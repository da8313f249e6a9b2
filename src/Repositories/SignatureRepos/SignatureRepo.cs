/*
 * Stores and serves signature images for the user whose id is read from the JWT, so every query is
 * limited to that user's rows. Reads load Signature rows that are not soft-deleted through EF
 * Core, then replace each stored Image path with a signed URL from Google storage, so callers get
 * links rather than raw paths. Deletion is soft: it only sets IsDeleted and saves. Creation
 * uploads the file to the configured folder, saves the returned path, then swaps in a signed URL
 * for the response. Every outcome is wrapped in a ResponseType with an HTTP-style status code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.ObjectStorage;
using e_signature_dotnet.Utils.TokenClaims;
using e_signature_dotnet.src.Utils.GoogleStorage;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace e_signature_dotnet.src.Repositories.SignatureRepos
{
    public class SignatureRepo : ISignatureRepo
    {
        private readonly DatabaseContext _dbContext;
        private readonly IJwtToken _jwtToken;
        private readonly IConfiguration _configuration;
        private readonly IUploadFileService _uploadFileService;
        private readonly IObjectStorageService _objectStorageService;
         private readonly IGoogleStorage _googleStorage;

        /// <summary>
        /// The object storage service is optional and defaults to null; every other dependency must
        /// be supplied.
        /// </summary>
        public SignatureRepo(DatabaseContext dbContext, IJwtToken jwtToken, IConfiguration configuration, IUploadFileService uploadFileService, IGoogleStorage googleStorage, IObjectStorageService? objectStorageService = null)
        {
            _dbContext = dbContext;
            _jwtToken = jwtToken;
            _configuration = configuration;
            _uploadFileService = uploadFileService;
            _objectStorageService = objectStorageService;
            _googleStorage = googleStorage;
          
        }

         public async Task<ResponseType> GetAllSignatures()
        {
            int userId = _jwtToken.ExtractUserId();

            // Newest signatures come first and soft-deleted rows are left out. Signed URLs are
            // then requested one at a time, each awaited before the next.
            List<Signature> signatureList = await _dbContext.Signatures.Where(s => s.UserId == userId && s.IsDeleted == false).OrderByDescending(s => s.CreatedAt).ToListAsync();
            // get signed url for each signature
            foreach (var s in signatureList)
            {
                s.Image = await _googleStorage.GenerateSignedUrl(s.Image);
            }
            // An empty list gives a 404 response rather than a 200 with no data.
            if (signatureList.Count > 0)
            {

                return new ResponseType()
                {
                    StatusCode = 200,
                    Message = "Data found.",
                    Data = signatureList
                };
            }

            return new ResponseType()
            {
                StatusCode = 404,
                Message = "Data not found."
            };
        }

        public async Task<ResponseType> GeSignature(int id)
        {
            int userId = _jwtToken.ExtractUserId();

            // Filtering on the user id as well as the signature id means another user's signature
            // returns the same 404 as an id that does not exist.
            Signature? signature = await _dbContext.Signatures.Where(s => s.UserId == userId && s.Id == id && s.IsDeleted == false).FirstOrDefaultAsync();
            if (signature != null)
            {
                signature.Image = await _googleStorage.GenerateSignedUrl(signature.Image);

                return new ResponseType()
                {
                    StatusCode = 200,
                    Message = "Data found.",
                    Data = signature
                };
            }
            
            return new ResponseType()
            {
                StatusCode = 404,
                Message = "Data not found."
            };
            
        }

        public async Task<ResponseType> DeleteSignature(List<int> ids)
        {
            int userId = _jwtToken.ExtractUserId();

            // Unlike the reads, this query does not filter on IsDeleted, so already deleted rows
            // are matched and counted again. Ids that belong to other users are silently ignored:
            // for ids [3, 7] where only 3 belongs to the caller, the count is 1 and the reply is
            // the singular "Signature deleted successfully."
            var signatures = await _dbContext.Signatures.Where(s => s.UserId == userId && ids.Contains(s.Id)).ToListAsync();
            if (signatures != null && signatures.Count > 0)
            {
                // loop the signatures and set isDeleted to true
                signatures.ForEach(s => s.IsDeleted = true);
                _dbContext.Signatures.UpdateRange(signatures);
                await _dbContext.SaveChangesAsync();
                
                return new ResponseType()
                {
                    StatusCode = 200,
                    Message = signatures.Count == 1 ? "Signature deleted successfully." : "Signatures deleted successfully."
                };
            }
            
            return new ResponseType()
            {
                StatusCode = 404,
                Message = "Signature not found."
            };

        }

        public async Task<ResponseType> CreateSignature(IFormFile image)
        {
            int userId = _jwtToken.ExtractUserId();

            var uploadPath = _configuration["FilePaths:Signatures"];
            var response = await _uploadFileService.UploadFile(uploadPath, image);
            if (response.StatusCode == 200)
            {
                Signature signature = new()
                {
                    Image = response.FilePath,
                    UserId = userId
                };
                _dbContext.Signatures.Add(signature);
                // Saving happens before signing, so the database keeps the storage path from the
                // upload, and only the returned object carries the signed URL.
                await _dbContext.SaveChangesAsync();
                signature.Image = await _googleStorage.GenerateSignedUrl(signature.Image);

                return new ResponseType()
                {
                    StatusCode = 200,
                    Message = "Signature saved successfully.",
                    Data = signature
                };
            }
            else
            {
                // On a failed upload, the upload service's status code and message are passed
                // through and nothing is written to the database.
                return new ResponseType()
                {
                    StatusCode = response.StatusCode,
                    Message = response.Message
                };
            }
        }
    }
}
