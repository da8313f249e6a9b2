/*
 * Builds downloadable PDFs for one document: its original files merged, an in-progress copy that
 * prefers signed files, a completion certificate, and a package of the signed files followed by
 * the certificate. Each flow loads the document through EF Core and gets addresses for stored
 * files from the storage helper. It reads them with iTextSharp, copies every page in order into a
 * new PDF at a random temp path, and uploads that PDF through SaveFinalizedCaseToServer. It then
 * answers with a ResponseType holding a signed address for the upload. Certificate, in-progress
 * and merged paths are written back onto the tracked document, and only the certificate path is
 * reused by later calls.
 */
using System.Text;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        /// <summary>
        /// Merges the original content of every file of a document into one PDF and records a
        /// Downloaded history entry for the caller. It answers 404 for an unknown id, 200 with a
        /// one-element array holding the signed address, or 500 with the exception message.
        /// </summary>
        public async Task<ResponseType> DownloadOriginalDocument(int documentId)
        {
            // Any exception, including the one rethrown by the merge block below, ends here and
            // becomes a 500 response.
            try
            {
                // extract the user id
                int userId = _jwtToken.ExtractUserId();
                // get the auth user
                User authUser = await _dbContext.Users.FindAsync(userId);

                // FirstOrDefaultAsync yields null when no document has this id, which the check
                // below turns into 404.
                var document = await _dbContext.Documents
                    .Where(d => d.Id == documentId)
                    .Include(d => d.User)
                    .Include(d => d.Files)
                    .ThenInclude(d => d.Overlays)
                    .ThenInclude(d => d.Signature)
                    .FirstOrDefaultAsync();

                if (document == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such document found with the provided id."
                    };
                }

                // creating a dwonload history
                DocumentHistory downloadHistory = new DocumentHistory
                {
                    DocumentId = document.Id,
                    Name = authUser.FirstName + " " + authUser.LastName,
                    status = DocumentHistoryStatus.Downloaded,
                    message = $"<b>{System.Net.WebUtility.HtmlEncode(authUser.FirstName)} {System.Net.WebUtility.HtmlEncode(authUser.LastName)}</b> has downloaded the document.",
                    CreatedAt = DateTime.UtcNow
                };
                // If no user matches the id from the token, reading its names above throws and the
                // outer catch returns 500 before anything is added.
                _dbContext.DocumentHistories.Add(downloadHistory);
                // The history entry is saved before merging starts, so the download is recorded
                // even if merging or uploading fails afterwards.
                await _dbContext.SaveChangesAsync();

                // Configured folder that SaveFinalizedCaseToServer receives as the upload
                // destination for the merged file.
                string finalizedPath = _configuration["FilePaths:Files"];

                List<string> filesList = new List<string>();

                foreach (var file in document.Files)
                {
                    // Null, empty and the literal "false" are all treated as "no content". For
                    // example, files with contents "a.pdf", "" and "false" give a list with one
                    // entry.
                    if (file.FileContent != null && file.FileContent != "" && file.FileContent != "false")
                    {
                        // The value returned by GenerateSignedUrl is later opened by PdfReader, so
                        // each file is fetched through its address rather than from local disk.
                        var base64PDF = await _googleStorage.GenerateSignedUrl(file.FileContent, 30);

                        filesList.Add(base64PDF);
                    }
                }

                var finalPath = "";

                string outputPdfPath = "";
                try
                {
                    // Only a path is produced here; FileMode.Create below creates the file, or
                    // overwrites it if it exists.
                    outputPdfPath = GetRandomTempFilePath(); // Use GetRandomTempFilePath to create the output PDF with .pdf extension

                    using (var fileStream = new FileStream(outputPdfPath, FileMode.Create))
                    {
                        var document1 = new iTextSharp.text.Document();
                        // PdfCopy has to be attached to the document before Open so that imported
                        // pages are copied as they are into the stream.
                        var copy = new PdfCopy(document1, fileStream);
                        document1.Open();

                        foreach (var filePath in filesList)
                        {
                            var reader = new PdfReader(filePath);

                            // iTextSharp numbers pages from 1, so the loop runs from 1 to
                            // NumberOfPages inclusive. A 3-page file adds pages 1, 2 and 3 in that
                            // order.
                            for (int i = 1; i <= reader.NumberOfPages; i++)
                            {
                                var importedPage = copy.GetImportedPage(reader, i);
                                copy.AddPage(importedPage);
                            }

                            reader.Close();
                        }

                        // Closing the iText document writes the finished PDF before the using
                        // block disposes the stream. With no qualifying files no page has been
                        // added, and the exception raised here is rethrown below.
                        document1.Close();
                    }
                    _logger.LogError("Download Document Merging files ::::: Processing File with ID -> ");

                    // The stored path returned here is what the response turns into a signed
                    // address.
                    finalPath = await SaveFinalizedCaseToServer(outputPdfPath, finalizedPath);

                }
                catch (Exception ex)
                {
                    // Handle exceptions appropriately
                    Console.WriteLine("Error merging PDFs: " + ex.Message);
                    // Rethrowing hands the error to the outer catch, which reports it as a 500
                    // with the message.
                    throw;
                }

                ResponseType responses = new()
                {
                    StatusCode = 200,
                    Message = "Document files retrieved successfully.",
                    Data = new string[] { await _googleStorage.GenerateSignedUrl(finalPath, 30) }
                };
                return responses;
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        // This method is reused in the download initiated document method
        public async Task<(string, byte[])> CreateAndGetInitiatedDocument(e_signature_dotnet.Models.Document document)
        {
            // Returns the uploaded path together with the merged bytes, or (null, null) after any
            // failure. Callers check the path for null to detect failure.
            try
            {
                // get or download the files of the document
                List<e_signature_dotnet.Models.File> files = _dbContext.Files.Where(f => f.DocumentId == document.Id).ToList();
                // Holds addresses in the order the files come back from the query, which is also
                // the page order of the merged PDF.
                List<string> filesList = new List<string>();

                // Check signed files first
                foreach (var signedFile in files)
                {
                    // Signed content takes priority. If two of three files are signed, only those
                    // two are merged and the third is left out. Only when no file is signed does
                    // the fallback below use every file's original content.
                    if (!string.IsNullOrEmpty(signedFile.SignedFileContent) && signedFile.SignedFileContent != "false")
                    {
                        var base64PDF = await _googleStorage.GenerateSignedUrl(signedFile.SignedFileContent, 30);

                        filesList.Add(base64PDF);
                    }
                }

                // If no signed files found, check regular files
                if (!filesList.Any())
                {
                    foreach (var file in files)
                    {
                        // Unlike the signed branch, this fallback adds every file, with no check
                        // on FileContent.
                        var base64PDF = await _googleStorage.GenerateSignedUrl(file.FileContent, 30);

                        filesList.Add(base64PDF);
                    }
                }

                // Define the path where the merged PDF will be saved
                string outputPdfPath = GetRandomTempFilePath(); // Use GetRandomTempFilePath to create the output PDF with .pdf extension

                try
                {
                    // Create the output PDF file stream
                    using (var fileStream = new FileStream(outputPdfPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // Create a new PDF document and PdfCopy writer
                        using (var documentStream = new iTextSharp.text.Document())
                        using (var pdfCopy = new PdfCopy(documentStream, fileStream))
                        {
                            // Open must come after PdfCopy is created and before any page is
                            // added.
                            documentStream.Open();

                            // Merge each file into the output PDF
                            foreach (var filePath in filesList)
                            {
                                // The using block disposes each reader once its pages have been
                                // copied.
                                using (var reader = new PdfReader(filePath))
                                {
                                    for (int i = 1; i <= reader.NumberOfPages; i++)
                                    {
                                        var importedPage = pdfCopy.GetImportedPage(reader, i);
                                        pdfCopy.AddPage(importedPage);
                                    }
                                }
                            }

                            // Closing explicitly finishes the PDF on disk before the surrounding
                            // using blocks end, so the bytes read afterwards are a complete file.
                            documentStream.Close();
                        }
                    }

                    // Read the output PDF file into a byte array
                    byte[] fileBytes = await System.IO.File.ReadAllBytesAsync(outputPdfPath);

                    // Save the merged PDF to the server
                    string finalizedPath = _configuration["FilePaths:Files"];
                    // The upload reads the temp file, so it has to happen before the delete below.
                    var result = await SaveFinalizedCaseToServer(outputPdfPath, finalizedPath);

                    // this is for the download endpoint, we need the base64 content
                    // since we have it from the above, we can simply use the fileBytes in the download endpoint

                    // finally delete the file from the systems temp directory after saving to S3
                    try
                    {
                        // The temp copy is not needed after upload. The bytes are already in
                        // memory and the stored path is in result.
                        System.IO.File.Delete(outputPdfPath);
                    }
                    catch (Exception deleteEx)
                    {
                        // A failed delete is only logged, so the caller still gets the result and
                        // bytes.
                        _logger.LogWarning("Failed to delete temporary file {FilePath}: {Error}",
                            outputPdfPath, deleteEx.Message);
                    }

                    // fileBytes lets a caller serve the PDF without downloading it again from
                    // storage.
                    return (result, fileBytes);
                }
                catch (Exception ex)
                {
                    // Errors while merging or uploading are logged with the document id and
                    // reported as a null pair instead of being thrown.
                    _logger.LogError(ex, "Error processing PDF for DocId: {DocId}", document.Id);
                    return (null, null);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while creating initiated document for DocId: {DocId}", document.Id);
                return (null, null);
            }
        }

        /// <summary>
        /// Builds an in-progress copy through CreateAndGetInitiatedDocument and stores its path on
        /// InitiatedCopy. It answers with a signed address for that path, 404 for an unknown id, or
        /// 500 on failure.
        /// </summary>
        public async Task<ResponseType> DownloadInitiatedDocumentAuth(int documentId)
        {
            try
            {
                // extract the user id
                int userId = _jwtToken.ExtractUserId();
                // get the auth user
                User authUser = await _dbContext.Users.FindAsync(userId);

                var document = await _dbContext.Documents
                    .Where(d => d.Id == documentId)
                    .Include(d => d.User)
                    .Include(d => d.Files)
                    .ThenInclude(d => d.Overlays)
                    .ThenInclude(d => d.Signature)
                    .FirstOrDefaultAsync();

                // An unknown id returns 404 before any history entry is added.
                if (document == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such document found with the provided id."
                    };
                }

                // creating a dwonload history
                DocumentHistory downloadHistory = new DocumentHistory
                {
                    DocumentId = document.Id,
                    Name = authUser.FirstName + " " + authUser.LastName,
                    status = DocumentHistoryStatus.Downloaded,
                    message = $"<b>{System.Net.WebUtility.HtmlEncode(authUser.FirstName)} {System.Net.WebUtility.HtmlEncode(authUser.LastName)}</b> has downloaded the In-Progress copy.",
                    CreatedAt = DateTime.UtcNow
                };
                // The entry is only added here. The single SaveChangesAsync further down persists
                // it together with InitiatedCopy, and the early 500 return below does not save it
                // in this method.
                _dbContext.DocumentHistories.Add(downloadHistory);

                // The returned bytes are not used by this endpoint; only the stored path matters
                // here.
                var (path, fileBytes) = await CreateAndGetInitiatedDocument(document);

                // A null path is how CreateAndGetInitiatedDocument signals that merging or
                // uploading failed.
                if (path == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 500,
                        Message = "Error while generating the pdf, Please Try again."
                    };
                }

                // Each call regenerates and overwrites InitiatedCopy, so the stored copy reflects
                // the files' state at the latest download.
                document.InitiatedCopy = path;
                await _dbContext.SaveChangesAsync();

                ResponseType responses = new()
                {
                    StatusCode = 200,
                    Message = "Document files retrieved successfully.",
                    Data = new string[] { await _googleStorage.GenerateSignedUrl(document.InitiatedCopy, 30) }
                };
                return responses;
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Path.GetRandomFileName returns an 8.3-style name such as "x3kq0m2a.wz1", so the result
        /// looks like "&lt;temp dir&gt;/x3kq0m2a.wz1.pdf". Nothing is created on disk here.
        /// </summary>
        public string GetRandomTempFilePath()
        {
            // Get the temporary directory path
            string tempDirectory = Path.GetTempPath();

            // Generate a random file name and ensure it has a .pdf extension
            string randomFileName = Path.GetRandomFileName();
            return Path.Combine(tempDirectory, randomFileName + ".pdf");
        }

        /// <summary>
        /// Returns a signed address for the document's certificate and creates the certificate only
        /// when none is stored. It answers 404 for a missing document, 409 when the document is not
        /// Completed or generation fails, and 500 on exceptions.
        /// </summary>
        public async Task<ResponseType> DownloadCertificate(int documentId)
        {
            try
            {
                var document = await _dbContext.Documents
                .Where(doc => doc.Id == documentId)
                .Include(doc => doc.Workspace)
                    .ThenInclude(w => w.Organization)
                .Include(d => d.Files)
                .ThenInclude(f => f.Overlays)
                .ThenInclude(x => x.Assignee)
                .FirstOrDefaultAsync();

                if (document == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Document not found." };
                }

                if (document.Status != DocumentStatus.Completed)
                {
                    return new ResponseType { StatusCode = 409, Message = "Document is not completed yet." };
                }

                // A stored certificate is reused as it is, so the reference number saved with it
                // stays unchanged.
                if (document.Certificate != "" && document.Certificate != null)
                {
                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Certificate downloaded.",
                        Data = await _googleStorage.GenerateSignedUrl(document.Certificate, 30)
                    };
                }

                string pdfPath;
                // One reference is passed to the generator and also saved on the document below,
                // so both use the same value.
                string referenceNummber = GenerateRandomString();
                pdfPath = await WriteTextOnPdfForDownloadCertificate(document, referenceNummber);

                // The generator signals failure with the string "false" instead of throwing, and
                // the code maps that to 409.
                if (pdfPath == "false")
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "Error while generating the pdf, Please Try again."
                    };
                }

                string finalizedPath = _configuration["FilePaths:Certificates"];
                _logger.LogError("Download Certificate ::::: Processing document with ID -> " + document.Id);

                var finalPath = await SaveFinalizedCaseToServer(pdfPath, finalizedPath);

                // The upload uses the same "false" convention for failure.
                if (finalPath == "false")
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "Error while generating the pdf, Please Try again."
                    };
                }

                // Saving the path makes later calls take the stored-certificate branch above
                // instead of generating a new reference.
                document.Certificate = finalPath;
                document.ReferenceNummber = referenceNummber;
                _dbContext.Documents.Update(document);
                await _dbContext.SaveChangesAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Certificate downloaded.",
                    Data = await _googleStorage.GenerateSignedUrl(finalPath, 30)
                };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.Message };
            }
        }

        /// <summary>
        /// Builds four groups of four characters drawn from the 26 uppercase letters and 10 digits,
        /// joined by hyphens, for 19 characters such as "7QX2-M0AB-K9ZD-41TC".
        /// </summary>
        private static string GenerateRandomString()
        {
            Random random = new Random();
            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // Next's upper bound is exclusive, so the index ranges from 0 to 35 and covers
                    // every character of the alphabet string.
                    int randomIndex = random.Next(0, "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".Length);
                    stringBuilder.Append("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"[randomIndex]);
                }

                // A hyphen follows only the first three groups, so the result never ends with one.
                if (i < 3)
                {
                    stringBuilder.Append("-");
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Makes sure the certificate exists and builds a merged PDF of the files, preferring
        /// signed or overlay-rendered content. It appends the certificate pages, uploads the
        /// combined PDF and answers with a signed address for it. It uses the same 404 and 409
        /// rules as DownloadCertificate, and exceptions become 500.
        /// </summary>
        public async Task<ResponseType> DownlaodBothDocs(int documentId)
        {
            try
            {
                string certifincateLink = "";
                string MergedFilePath = "";
                string finalizedPath = _configuration["FilePaths:Files"];
                string CertificatefinalizedPath = _configuration["FilePaths:Certificates"];

                var document = await _dbContext.Documents
                   .Where(doc => doc.Id == documentId)
                   .Include(doc => doc.Workspace)
                      .ThenInclude(w => w.Organization)
                   .Include(d => d.Files)
                   .ThenInclude(f => f.Overlays)
                   .ThenInclude(x => x.Assignee)
                   .FirstOrDefaultAsync();

                if (document == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Document not found." };
                }

                if (document.Status != DocumentStatus.Completed)
                {
                    return new ResponseType { StatusCode = 409, Message = "Document is not completed yet." };
                }

                // This check and the next one are complementary, so exactly one runs: reuse the
                // stored certificate or generate a new one.
                if (document.Certificate != "" && document.Certificate != null)
                {
                    certifincateLink = await _googleStorage.GenerateSignedUrl(document.Certificate, 30);
                }

                if (document.Certificate == "" || document.Certificate == null)
                {

                    string pdfPath;
                    string referenceNummber = GenerateRandomString();
                    // Generation, upload and persistence follow the same steps as
                    // DownloadCertificate, including the "false" failure checks.
                    pdfPath = await WriteTextOnPdfForDownloadCertificate(document, referenceNummber);


                    if (pdfPath == "false")
                    {
                        return new ResponseType
                        {
                            StatusCode = 409,
                            Message = "Error while generating the pdf, Please Try again."
                        };
                    }

                    _logger.LogError("Download Both Docs ::::: Processing document with ID -> " + document.Id);

                    var finalPath = await SaveFinalizedCaseToServer(pdfPath, CertificatefinalizedPath);

                    if (finalPath == "false")
                    {
                        return new ResponseType
                        {
                            StatusCode = 409,
                            Message = "Error while generating the pdf, Please Try again."
                        };
                    }

                    document.Certificate = finalPath;
                    document.ReferenceNummber = referenceNummber;
                    _dbContext.Documents.Update(document);
                    // The certificate is saved before the files are merged, so it is kept even if
                    // merging fails later.
                    await _dbContext.SaveChangesAsync();
                    certifincateLink = await _googleStorage.GenerateSignedUrl(finalPath, 30);
                }

                List<string> filesList = new List<string>();

                // Each file is chosen in order. If A is signed, B has two overlays and C has none,
                // the list holds A's signed content, a freshly rendered B and C's original.
                foreach (var file in document.Files)
                {
                    if (file.SignedFileContent != null && file.SignedFileContent != "" && file.SignedFileContent != "false")
                    {
                        var base64PDF = await _googleStorage.GenerateSignedUrl(file.SignedFileContent, 30);

                        // Overlays were loaded with the document, so Count reflects the stored
                        // overlay rows for this file.
                        filesList.Add(base64PDF);
                    }
                    else if (file.Overlays.Count > 0)
                    {
                        //No signature has downloaded the file with overlaye
                        var proccessedFile = await WriteTextOnPdf(file.Overlays);

                        _logger.LogError("Download Both Docs ::::: Processing file with ID -> " + file.Id);

                        var path = await SaveFinalizedCaseToServer(proccessedFile, finalizedPath);

                        // Storing the rendered path as SignedFileContent means later calls take
                        // the first branch for this file instead of rendering it again.
                        file.SignedFileContent = path;
                        await _dbContext.SaveChangesAsync();

                        var base64PDF = await _googleStorage.GenerateSignedUrl(file.SignedFileContent, 30);

                        filesList.Add(base64PDF);
                    }
                    else
                    {
                        filesList.Add(await _googleStorage.GenerateSignedUrl(file.FileContent, 30));
                    }

                }

                try
                {
                    var outputPdfPath = GetRandomTempFilePath(); // Use GetRandomTempFilePath to create the output PDF with .pdf extension

                    using (var fileStream = new FileStream(outputPdfPath, FileMode.Create))
                    {
                        var document1 = new iTextSharp.text.Document();
                        var copy = new PdfCopy(document1, fileStream);
                        document1.Open();

                        foreach (var filePath in filesList)
                        {
                            // Pages are appended in the order of filesList, so the merged PDF
                            // follows the file order of the loaded document.
                            var reader = new PdfReader(filePath);

                            for (int i = 1; i <= reader.NumberOfPages; i++)
                            {
                                var importedPage = copy.GetImportedPage(reader, i);
                                copy.AddPage(importedPage);
                            }

                            reader.Close();
                        }

                        document1.Close();
                    }

                    _logger.LogError("Download Both Doc - Merging Files ::::: Processing document with ID -> " + document.Id);

                    MergedFilePath = await SaveFinalizedCaseToServer(outputPdfPath, finalizedPath);
                    // The merged file's stored path is kept on the document and saved right away,
                    // before the certificate is appended.
                    document.MergerdFiles = MergedFilePath;
                    await _dbContext.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    // Handle exceptions appropriately
                    Console.WriteLine("Error merging PDFs: " + ex.Message);
                    // Rethrowing sends the error to the outer catch, which returns it as a 500.
                    throw;
                }

                // A fresh signed address is needed because MergePDFs reads the merged file through
                // PdfReader. The variable now holds that address instead of the stored path.
                MergedFilePath = await _googleStorage.GenerateSignedUrl(document.MergerdFiles, 30);

                // The merged file's pages come first, followed by every certificate page.
                byte[] mergedFileBytes = MergePDFs(MergedFilePath, certifincateLink);

                // Save merged PDF to a temporary file
                string tempFilePath = GetRandomTempFilePath();
                // SaveFinalizedCaseToServer takes a file path, so the in-memory result is written
                // to a temp file first.
                await System.IO.File.WriteAllBytesAsync(tempFilePath, mergedFileBytes);

                _logger.LogError("Download Certificate = Both Files Path ::::: Processing document with ID -> " + document.Id);
                // The combined package is uploaded to the Files folder, not the Certificates
                // folder.
                var finalpath = await SaveFinalizedCaseToServer(tempFilePath, finalizedPath);

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Files Downloaded.",
                    Data = await _googleStorage.GenerateSignedUrl(finalpath, 30)
                };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.Message };
            }
        }

        /// <summary>
        /// Concatenates all pages of the first source and then all pages of the second into one PDF
        /// held in memory. Each source is whatever PdfReader accepts as a string, here signed
        /// addresses.
        /// </summary>
        private static byte[] MergePDFs(string pdfFilePath1, string pdfFilePath2)
        {
            using (var memoryStream = new MemoryStream())
            {
                var document = new iTextSharp.text.Document();
                var pdfCopy = new PdfCopy(document, memoryStream);

                document.Open();

                var reader1 = new PdfReader(pdfFilePath1);
                for (int i = 1; i <= reader1.NumberOfPages; i++)
                {
                    pdfCopy.AddPage(pdfCopy.GetImportedPage(reader1, i));
                }

                var reader2 = new PdfReader(pdfFilePath2);
                for (int i = 1; i <= reader2.NumberOfPages; i++)
                {
                    pdfCopy.AddPage(pdfCopy.GetImportedPage(reader2, i));
                }

                // Closing the document also closes the MemoryStream it writes to. ToArray still
                // works on a closed MemoryStream, so the bytes can be returned afterwards.
                document.Close();

                return memoryStream.ToArray();
            }
        }
    }
}
