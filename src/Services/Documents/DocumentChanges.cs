/*
 * Declares DocumentChanges as an implementation of IDocumentChanges; the class body defines no
 * members.
 */
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.src.DTO.ViewDtos;
using e_signature_dotnet.src.DTOs;
using e_signature_dotnet.src.Models;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;

namespace e_signature_dotnet.src.Services.Documents
{
    public class DocumentChanges : IDocumentChanges
    {
        
    }
}
