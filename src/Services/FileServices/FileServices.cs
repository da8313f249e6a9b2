/*
 * Manages PDF files attached to documents: it uploads them through the upload service, records
 * them as File rows in the database context, and returns signed storage URLs in place of stored
 * paths. ReplaceFile and CreateFilesAsync both open a database transaction, call UploadFile with
 * the configured FilePaths:Files path, save the File rows and commit. Only after the commit do
 * they swap FileContent for a signed URL, so the database keeps the storage path.
 * UpdateFileIndexing reorders files within one document by writing new Index values. The class
 * derives from ControllerBase so that several methods can return helpers such as Ok, NotFound and
 * BadRequest.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.DTO.FileDtos;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Services.FileServices;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.ObjectStorage;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Document = e_signature_dotnet.Models.Document;
using File = e_signature_dotnet.Models.File;


namespace e_signature_dotnet.src.Services.FileServices
{
    public class FileServices : ControllerBase, IFileServices
    {
        private readonly DatabaseContext dbContext;
        /// <summary>
        /// Supplies the FilePaths:Files value that is passed to UploadFile as the target path.
        /// </summary>
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        private readonly IUploadFileService _uploadFileService;
        private readonly IObjectStorageService _objectStorageService;
        /// <summary>
        /// Called only after a commit, with 30 as the second argument, to turn a stored path into a
        /// signed URL for the response.
        /// </summary>
        private readonly IGoogleStorage _googleStorage;

        public FileServices(DatabaseContext _dbContext,
                                Microsoft.Extensions.Configuration.IConfiguration configuration,
                                IUploadFileService uploadFileService,
                                IObjectStorageService objectStorageService,
                                IGoogleStorage googleStorage)
        {
            this.dbContext = _dbContext;
            _configuration = configuration;
            _uploadFileService = uploadFileService;
            _objectStorageService = objectStorageService;
            _googleStorage = googleStorage;
        }

        /// <summary>
        /// Swaps the file identified by dto.FileId for a newly uploaded PDF. The old row and its
        /// overlays are removed, the upload is stored, and a new row is added under dto.DocumentId
        /// that keeps the old row's Index, so the file stays in the same position. The removals and
        /// the insert are saved together in one SaveChangesAsync inside the transaction.
        /// </summary>
        public async Task<ResponseType> ReplaceFile(ReplaceFileDto dto)
        {
            var fileData = dto.FileContent;
            var fileExtension = Path.GetExtension(dto.FileContent.FileName);

            // Content is checked before any database work by trying to parse it as a PDF; the
            // extension is checked separately further down, so a file must pass both checks.
            if (!IsPdfFile(fileData))
            {
                return new ResponseType()
                {
                    StatusCode = StatusCodes.Status409Conflict,
                    Message = "Invalid file format!"
                };
            }
            // A using declaration disposes the transaction on every return path; the explicit
            // rollbacks cover a failed upload and thrown exceptions.
            using var transaction = await dbContext.Database.BeginTransactionAsync();
            try
            {
                {
                    var getFile = await dbContext.Files.FindAsync(dto.FileId);
                    var path = _configuration["FilePaths:Files"];

                    if (getFile != null)
                    {
                        // Overlays point to the file through FileId, so they are staged for
                        // removal together with it.
                        var getOverlays = await dbContext.Overlays.Where(x => x.FileId == getFile.Id).ToListAsync();

                        if (getOverlays.Count > 0)
                        {
                            dbContext.Overlays.RemoveRange(getOverlays);
                        }

                        // Removal is only staged here; it takes effect at SaveChangesAsync, in the
                        // same save as the new row's insert.
                        dbContext.Files.Remove(getFile);
                    }

                    var newFileData = new FileUploadResponseType();

                    if (fileExtension != ".pdf")
                    {
                        return new ResponseType()
                        {
                            StatusCode = StatusCodes.Status409Conflict,
                            Message = "Invalid file! Please make sure you are uploading a file with the extension '.pdf'."
                        };
                    }
                              // FilePath from this result becomes the new row's FileContent; any
                              // status other than 200 aborts the replacement.
                              var uploadedFile =  await _uploadFileService.UploadFile( path, fileData);

                              newFileData = uploadedFile;
                    if (newFileData.StatusCode != StatusCodes.Status200OK)
                    {
                        await transaction.RollbackAsync();

                        return new ResponseType()
                        {
                            StatusCode = 500,
                            Message = "Failed to replace file! Please try again."
                        };
                    }

                    // Title is the uploaded name without its extension plus .pdf, so report.pdf
                    // stays report.pdf. Size converts the byte length to int, and Convert.ToInt32
                    // throws OverflowException above int.MaxValue, which the catch returns as a
                    // 500.
                    var newFile = new File
                    {
                        DocumentId = dto.DocumentId,
                        FileContent = (newFileData.FilePath != null) ? newFileData.FilePath : null,
                        Size = Convert.ToInt32(fileData.Length),
                        Title =  Path.GetFileNameWithoutExtension(dto.FileContent.FileName) + ".pdf",
                        Index = getFile.Index
                    };

                    dbContext.Add(newFile);
                    await dbContext.SaveChangesAsync();
                    // Committing before the signed URL step keeps the storage path in the database
                    // while the returned entity carries the URL.
                    await transaction.CommitAsync();

                    newFile.FileContent = await _googleStorage.GenerateSignedUrl(newFile.FileContent,30);
                    return new ResponseType()
                    {
                        StatusCode = StatusCodes.Status200OK,
                        Message = "File replaced successfullly.",
                        Data = newFile
                    };
                }
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();

                return new ResponseType()
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.Message
                };
            }
        }


        /// <summary>
        /// Adds each uploaded PDF to document fileDto.DocumentId and places it after the highest
        /// existing Index. Each file is saved as soon as it is processed, but the transaction is
        /// committed only after the loop has handled every file.
        /// </summary>
        public async Task<IActionResult> CreateFilesAsync(AddfileDto fileDto)
        {
            var path = _configuration["FilePaths:Files"];
            var transaction = await dbContext.Database.BeginTransactionAsync();

            try
            {
                var responseFiles = new List<File>();
                fileDto.FileContents.Reverse();
                foreach (var currentFile in fileDto.FileContents)
                {

                    var fileExtension = Path.GetExtension(currentFile.FileName);

                    // Only the extension is checked here; the content is not parsed the way
                    // ReplaceFile does it.
                    if (fileExtension != ".pdf")
                    {
                        return BadRequest(new { Message = "Invalid file! Please ensure that you provide a file with a valid file extension, such as .pdf" });
                    }

                    var fileData = currentFile;

                    // The document and its Files are reloaded on each pass, so files saved in
                    // earlier passes count when the next Index is computed.
                    var doc = await dbContext.Documents.Include(d => d.Files).Where(d => d.Id == fileDto.DocumentId).FirstOrDefaultAsync();

                    if (doc == null)
                    {
                        return NotFound(new { Message = "No such file found" });
                    }

                    FileUploadResponseType? uploadedDoc;


                    uploadedDoc = await _uploadFileService.UploadFile(path, fileData);

                    if (uploadedDoc.StatusCode != StatusCodes.Status200OK)
                    {
                        await transaction.RollbackAsync();
                        return BadRequest("Failed to replace file! Please try again.");
                    }

                    // Takes the largest existing Index, cast to int? so that an empty file list
                    // gives null instead of 0. Null leads to Index 0; otherwise the result is the
                    // maximum plus one, so indexes 0, 1 and 4 give 5.
                    var index = doc.Files.Select(x=>(int?)x.Index).OrderByDescending(x=>x).Select(x => x).FirstOrDefault();
                    int numberIndex = 0;

                    if (index != null)
                    {
                        numberIndex = index.Value + 1;
                    }
                    var file = new File
                    {
                        Title = Path.GetFileNameWithoutExtension(currentFile.FileName) + ".pdf",
                        Size =  Convert.ToInt32(fileData.Length),
                        FileContent = uploadedDoc?.FilePath,
                        DocumentId = doc.Id,
                        Index = numberIndex,
                    };

                    dbContext.Files.Add(file);
                    // Saving here assigns file.Id, which the FindAsync call below relies on.
                    await dbContext.SaveChangesAsync();

                    


                    var getCreatedFile = await dbContext.Files.FindAsync(file.Id);

                    var filed = getCreatedFile;
                    // Overlays is set to an empty array so the response lists no overlays for the
                    // new file.
                    filed.Overlays = Array.Empty<Overlay>();

                    responseFiles.Add(filed);

                }
                await transaction.CommitAsync();

                // Signed URLs replace FileContent only on the returned objects after the commit;
                // no further SaveChanges runs, so the stored paths stay in the database.
                foreach (var fileCreated in responseFiles)
                {
                    var file = fileCreated;

                    var getTheUrl = await _googleStorage.GenerateSignedUrl(fileCreated.FileContent, 30);
                    file.FileContent = getTheUrl;
                }


                return Ok(new { Message = "Files uploaded successfully", Files = responseFiles });
            }
            catch (Exception ex)
            {
                // Handle any exceptions or errors here
                return BadRequest("Error: " + ex.Message);
            }
        }


        /// <summary>
        /// Copies the whole upload into a MemoryStream and returns its bytes, so memory use grows
        /// with file size.
        /// </summary>
        private byte[] ConvertIFormFileToBytes(IFormFile file)
        {
            using (var memoryStream = new MemoryStream())
            {
                file.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Reads a file from local disk into memory and wraps it as an IFormFile named after the
        /// file, with ContentType fixed to application/pdf whatever the content is.
        /// </summary>
        private IFormFile ConvertFilePathToIFormFile(string filePath)
        {
            var fileBytes = System.IO.File.ReadAllBytes(filePath);
            var fileName = System.IO.Path.GetFileName(filePath);

            var fileContentType = "application/pdf";
            // Headers is assigned before ContentType because FormFile stores ContentType inside
            // its Headers dictionary, and object initializers run in the order written.
            var formFile = new FormFile(new MemoryStream(fileBytes), 0, fileBytes.Length, fileName, fileName)
            {
                Headers = new HeaderDictionary(),
                ContentType = fileContentType
            };

            return formFile;
        }

        /// <summary>
        /// Treats a file as a PDF if iTextSharp's PdfReader can open its stream; any exception,
        /// including an I/O failure, counts as not a PDF.
        /// </summary>
        private bool IsPdfFile(IFormFile file)
            {
                try
                {
                    using (Stream stream = file.OpenReadStream())
                    {
                        PdfReader pdfReader = new PdfReader(stream);
                        return true; // It's a PDF since no exception was thrown
                    }
                }
                catch
                {
                    return false; // Not a PDF since an exception was thrown
                }
        }


        /// <summary>
        /// Reads up to the first 8 bytes and compares them against two fixed byte signatures. The
        /// length checks stop files shorter than 4 or 8 bytes from indexing past the end of the
        /// array, since ReadBytes returns fewer bytes at the end of the stream.
        /// </summary>
        private bool IsWordFile(IFormFile file)
        {
            using (Stream stream = file.OpenReadStream())
            using (BinaryReader reader = new BinaryReader(stream))
            {
                byte[] fileHeader = reader.ReadBytes(8); // Read the first 8 bytes of the file

                // Check for the typical signature of a Word document
                if (fileHeader.Length >= 4 &&
                    fileHeader[0] == 0x50 && fileHeader[1] == 0x4B && fileHeader[2] == 0x03 && fileHeader[3] == 0x04)
                {
                    // ZIP archive signature (docx is based on ZIP)
                    return true;
                }
                else if (fileHeader.Length >= 8 &&
                         fileHeader[0] == 0xD0 && fileHeader[1] == 0xCF && fileHeader[2] == 0x11 && fileHeader[3] == 0xE0 &&
                         fileHeader[4] == 0xA1 && fileHeader[5] == 0xB1 && fileHeader[6] == 0x1A && fileHeader[7] == 0xE1)
                {
                    // OLE compound file signature (doc)
                    return true;
                }
                else
                {
                    return false; // Not a Word file
                }
            }
        }

        /// <summary>
        /// Looks up the row synchronously and removes only the File row; returns 404 when no row
        /// matches id.
        /// </summary>
        public async Task<IActionResult> DeleteFileAsync([FromBody] int id)
        {
            var file = dbContext.Files.FirstOrDefault(x => x.Id == id);
            if (file == null)
            {
                return NotFound(new { Message = "No such file found" });
            }
            dbContext.Files.Remove(file);
            dbContext.SaveChanges();
            return Ok(new { Message = "File deleted successfully" });
        }


        /// <summary>
        /// Returns the entity wrapped in an anonymous object under the name File, with the stored
        /// FileContent left as it is.
        /// </summary>
        public async Task<ActionResult<File>> GetFileIdAsync(int id)
        {
            var Files = await dbContext.Files.FindAsync(id);

            if (Files == null)
            {
                return NotFound(new { Message = "No such file found" });
            }

            return Ok(new { File = Files });
        }


        /// <summary>
        /// Loads every file row and replaces each non-null FileContent with the FilePath that the
        /// upload service's GetFile returns. The entities are tracked but never saved afterwards,
        /// so the database keeps the original values.
        /// </summary>
        public async Task<ActionResult<IEnumerable<File>>> GetFileAsync()
        {
            var File = await dbContext.Files.ToListAsync();

            foreach(var file in File)
            {
                if (file.FileContent != null)
                {
                    var response = await _uploadFileService.GetFile(file.FileContent);
                    file.FileContent = response.FilePath;
                }
                else
                {
                    file.FileContent = null;
                }
            }

            return Ok(new { File });
        }




        /// <summary>
        /// Attaches the caller's entity and marks it Modified, so every column is written and not
        /// only the changed ones; returns 400 when the route id and the entity Id differ.
        /// </summary>
        public async Task<ActionResult> UpdateFileAsync(int id, File File)
        {
            if (id != File.Id)
            {
                return BadRequest();
            }

            dbContext.Entry(File).State = EntityState.Modified;

            try
            {
                await dbContext.SaveChangesAsync();
                return Ok(new { Message = "File Updated successfully" });
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!FileExists(id))
                {
                    return NotFound(new { Message = "No such file found" });
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies new Index values from the request to the files of one document, which is chosen
        /// by the first entry's FileId. Entries that name files in other documents match nothing in
        /// the loop and are ignored.
        /// </summary>
        public async Task<ResponseType> UpdateFileIndexing(List<UpdateFileIndexingDto> updateFileIndexDto)
        {
            var response = new ResponseType();

            try
            {
                if (updateFileIndexDto == null || !updateFileIndexDto.Any())
                {
                    response.StatusCode = StatusCodes.Status409Conflict;
                    response.Message = "Files cannot be null or empty";
                    return response;
                }

                // Fetch the document ID associated with the first file in the list
                var documentId = await dbContext.Files
                     .Where(f => f.Id == updateFileIndexDto.First().FileId)
                     .Select(f => f.DocumentId)
                     .SingleOrDefaultAsync();

                // SingleOrDefaultAsync yields 0 when no file matches, so 0 stands for a missing
                // file.
                if (documentId == 0)
                {
                    response.StatusCode = StatusCodes.Status404NotFound;
                    response.Message = "Document not found for the given FileId";
                    return response;
                }

                // Once we have the document ID, retrieve all files linked to that document
                var getFiles = await dbContext.Files
                    .AsNoTracking()
                    .Where(f => f.DocumentId == documentId)
                    .ToListAsync();

                foreach (var file in getFiles)
                {
                    // SingleOrDefault throws if the request lists the same FileId twice, and the
                    // catch reports that as a 500.
                    var indexToUpdate = updateFileIndexDto.SingleOrDefault(x => x.FileId == file.Id);

                    if (indexToUpdate != null)
                    {
                        file.Index = indexToUpdate.Index;
                        // The files were loaded without tracking, so Update attaches each one and
                        // marks all of its columns modified; files without a matching entry are
                        // never attached and are not written.
                        dbContext.Files.Update(file);
                    }
                }

                // All index changes are saved in one call, and Index values are not checked for
                // uniqueness, so duplicates in the request are stored as given.
                await dbContext.SaveChangesAsync();

                response.StatusCode = StatusCodes.Status200OK;
                response.Message = "File indexing updated successfully.";
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = StatusCodes.Status500InternalServerError;
                response.Message = ex.Message;
                return response;
            }
        }

        private bool FileExists(int id)
        {
            return dbContext.Overlays.Any(o => o.Id == id);
        }


    }
}
