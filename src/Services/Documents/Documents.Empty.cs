using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.DTO.ViewDtos;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.Design;
using System.Security.Cryptography;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
    }
}
