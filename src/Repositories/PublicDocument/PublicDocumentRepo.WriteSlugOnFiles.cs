/*
 * Stamps a slug onto a document's signed PDF files once no assignee on that document is still
 * pending. For each listed file, it downloads the signed PDF through a signed storage URL and
 * writes the slug text on it. It then uploads the result to the configured files path and points
 * the file record at the new upload. Changes are saved once, after every file has been processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace e_signature_dotnet.Repositories.PublicDocument
{
    public partial class PublicDocumentRepo : IPublicDocumentRepo
    {
        public async Task WriteSlugOnFiles(List<int> fileIds, int id, Guid? slug)
        {
            // The new scope supplies the DatabaseContext that loads and saves the files, while the
            // assignee query runs on the injected _dbContext.
            using (var scope = _serviceProvider.CreateScope())
            {
                var _context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
                try
                {
                    // An assignee counts as pending if it is not Signed, except that a
                    // ReceiveInitiatedCopy recipient stops counting once its status is CopySent.
                    var DocAssignee = await _dbContext.Assignees
                        .OrderByDescending(a => a.Indexing)
                        .Where(a => a.DocumentId == id && a.Status != AssigneeStatus.Signed && ((a.Authorization == FileAuthorizationType.ReceiveInitiatedCopy && a.Status != AssigneeStatus.CopySent) || a.Authorization != FileAuthorizationType.ReceiveInitiatedCopy))
                        .ToListAsync(); 

                    // For example, one signer who is Signed and one copy recipient who is CopySent
                    // leave this list empty, so stamping runs; any other unsigned assignee skips
                    // all work.
                    if(DocAssignee.Count == 0)
                    {
                        var FilesToDelete = await _context.Files
                            .Include(query => query.FileLinks)
                            .Where(f => fileIds.Contains(f.Id)).ToListAsync();

                        if(FilesToDelete.Count > 0)
                        {
                            foreach (var file in FilesToDelete)
                            {
                                // Files whose signed content is null, empty or the text "false"
                                // are left unchanged.
                                if (file.SignedFileContent == "" || file.SignedFileContent == null || file.SignedFileContent == "false")
                                {
                                    continue; // Move to the next iteration
                                }
                                string googleCloudPath = await _googleStorage.GenerateSignedUrl(file.SignedFileContent, 30);

                                _logger.LogError(" ------- PUB-WriteSlugOnFile : " + file.SignedFileContent);

                                IFormFile convertedFile = await _documentRepo.ConvertUrlToIFormFileAsync(googleCloudPath);

                                string formattedFile = await _documentRepo.WriteTextOnPdfBeforeCreating(_documentRepo.ConvertIFormFileToBytes(convertedFile), slug);

                                convertedFile = _documentRepo.ConvertFilePathToIFormFile(formattedFile);

                                var serverPathImgs = _configuration["FilePaths:Files"];

                                var responseFile = new FileUploadResponseType();
                                responseFile = await _uploadFileService.UploadFile(serverPathImgs, convertedFile);

                                // The record now points to the stamped upload in place of the
                                // previous signed file.
                                file.SignedFileContent = responseFile.FilePath;

                                _context.Files.Update(file);
                            }

                            // If any file throws earlier in the loop, this call is never reached,
                            // so none of the loop's updates are saved.
                            await _context.SaveChangesAsync();
                        }
                    }
                }
                catch (System.Exception)
                {
                    throw;
                }
            }


        }
    }
}
