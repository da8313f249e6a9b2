/*
 * File records: create from a DTO, list, fetch, update and delete by id, swap a file's content
 * with ReplaceFile, and update index values for many files in one call. File here is the model
 * type from the imported namespaces.
 */
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.src.DTO.FileDtos;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Services.FileServices;

using Microsoft.AspNetCore.Mvc;
using DTO.Documents;
using Models;
using global::e_signature_dotnet.Models;

public interface IFileServices
{
    Task<IActionResult> CreateFilesAsync(
            [FromBody] AddfileDto File
        );
    Task<ActionResult<IEnumerable<File>>> GetFileAsync();
    /// <summary>
    /// Takes a whole entity, in a parameter named Document, rather than a DTO.
    /// </summary>
    Task<ActionResult> UpdateFileAsync(int id, File Document);
    Task<IActionResult> DeleteFileAsync([FromBody] int id);
    Task<ActionResult<File>> GetFileIdAsync(int id);
    Task<ResponseType> ReplaceFile(ReplaceFileDto dto);
    Task<ResponseType> UpdateFileIndexing(List<UpdateFileIndexingDto> updateFileIndexDto);
}
