using e_signature_dotnet.DTO.PublicDocumentDto;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace e_signature_dotnet.Repositories.PublicDocument
{
    public partial class PublicDocumentRepo : IPublicDocumentRepo
    {
        public async Task<ResponseType> DocumentUpdateSign(int documentId, DocumentSignUpdateDto signUpdateDto, string? ipAddress)
        {
            try
            {
                var overlay = await _dbContext.Overlays
                    .Include(x => x.Assignee)
                    .Where(o => o.Id == signUpdateDto.OverlayId
                        && o.Assignee.DocumentId == (int?)documentId
                        && o.Assignee.Email == signUpdateDto.Email)
                    .FirstOrDefaultAsync();

                if (overlay == null)
                {
                    // Overlay not found
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such overlay found with the provided id.",
                    };
                }

                var assignee = await _dbContext.Assignees
                    .Where(query => query.DocumentId == (int?)documentId && query.Email == signUpdateDto.Email)
                    .FirstOrDefaultAsync();

                int signatureId = 0;
                if (signUpdateDto.SignatureId == null)
                {
                    // Save the new signature image in S3 bucket

                    var filePath = _configuration["FilePaths:Signatures"];
                    var uploadFileResponse = await _uploadFileService.UploadFile(filePath, signUpdateDto.SignatureImage!, null);
                    if (uploadFileResponse.StatusCode != StatusCodes.Status200OK)
                    {
                        return new ResponseType
                        {
                            StatusCode = 500,
                            Message = "Failed to sign! Please try again.",
                        };
                    }

                    var result = new Signature
                    {
                        Image = uploadFileResponse.FilePath,
                        AssigneeId = assignee?.Id,
                    };

                    _dbContext.Signatures.Add(result);
                    await _dbContext.SaveChangesAsync();
                    signatureId = result.Id;
                }

                else
                {
                    // Fecth the existing signature image from s3 and update the document
                    var signature = await _dbContext.Signatures
                        .Where(query => query.Id == signUpdateDto.SignatureId
                            && _dbContext.Assignees.Any(a => a.Id == query.AssigneeId && a.Email == signUpdateDto.Email))
                        .FirstOrDefaultAsync();
                    if (signature == null)
                    {
                        // No such signature found 
                        return new ResponseType
                        {
                            StatusCode = 404,
                            Message = "No such signature found with the provided id.",
                        };
                    }

                    signatureId = signature.Id;
                }

                overlay.SignatureId = signatureId;

                overlay.IpAddress = ipAddress;
                overlay.UpdatedAd = DateTime.UtcNow;
                _dbContext.Overlays.Update(overlay);
                await _dbContext.SaveChangesAsync();

                var activity = new Activity
                {
                    PerformBy = null,
                    Type = ActivityType.Signature,
                    IpAddress = ipAddress,
                    SignatureId = signatureId,
                    DocumentId = documentId,
                };
                _dbContext.Activities.Add(activity);
                await _dbContext.SaveChangesAsync();

                var sendersAssignee = await _dbContext.Assignees
                       .Where(x => x.Email == overlay.Assignee.Email && x.DocumentId == documentId)
                       .FirstOrDefaultAsync();
                if (sendersAssignee != null)
                {
                    var newDocumentHistory = new DocumentHistory
                    {
                        DocumentId = documentId,
                        Name = sendersAssignee.FirstName + " " + sendersAssignee.LastName,
                        status = DocumentHistoryStatus.Signed,
                        message = "<b>" + sendersAssignee.FirstName + " " + sendersAssignee.LastName + "</b> has Signed this document.",
                        CreatedAt = DateTime.UtcNow
                    };
                    _dbContext.DocumentHistories.Add(newDocumentHistory);
                    await _dbContext.SaveChangesAsync();
                }

                var signature_1 = await _dbContext.Signatures
                       .Where(query => query.Id == signatureId)
                       .FirstOrDefaultAsync();
                if (signature_1 == null)
                {
                    // No such signature found 
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such signature found with the provided id.",
                    };
                }

                signature_1.Image = _uploadFileService.GetFile(signature_1.Image!).Result.FilePath;

                var data = signature_1;

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Document signed successfully.",
                    Data = data
                };

            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.Message
                };
            }
        }
    }
}
