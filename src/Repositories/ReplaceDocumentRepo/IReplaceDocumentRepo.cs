/*
 * Contract for replacing a document from a ReplaceDocumentDto, given the client IP.
 */
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.Repositories.ReplaceDocumentRepo
{
   public interface IReplaceDocumentRepo 
    {
        Task<ResponseType> ReplaceDocument(ReplaceDocumentDto replaceDocumentDto,string clientIp);

    } 
}
