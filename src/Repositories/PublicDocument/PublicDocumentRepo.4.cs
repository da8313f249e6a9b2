#nullable disable
using AutoMapper;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Interfaces;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.PublicDocumentDto;
using e_signature_dotnet.src.Interfaces;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.Json;
using System.Threading.Tasks;
using Document = e_signature_dotnet.src.Models.Document;



namespace e_signature_dotnet.Repositories.PublicDocument;

public partial class PublicDocumentRepo : IPublicDocumentRepo
{
    #region Get All Overlay
    public async Task<ResponseType> GetOverlaysWithComments(DocumentGetPublicCommentOverlay docCommentDto)
    {
        List<int> assigneeIds = new List<int>();
        if (docCommentDto.AssigneeIds != null && docCommentDto.AssigneeIds.Any())
        {
            assigneeIds = docCommentDto.AssigneeIds;
        }
        else if (docCommentDto.AssigneId != null)
        {
            assigneeIds.Add((int)docCommentDto.AssigneId);
        }

        var new1 = await _dbContext.Overlays
             .Include(o => o.File)
             .ThenInclude(f => f.Document)
             .Where(o => o.File.Document.Id == docCommentDto.DocumentId
                && ((o.userId == docCommentDto.InitiatorId) && (assigneeIds.Contains((int)o.AssigneeId))
                 || (assigneeIds.Contains((int)o.userId)) && (o.AssigneeId == docCommentDto.InitiatorId)))
                .GroupBy(o => new { o.FileId, o.PositionX, o.PositionY, o.PageNo })
                .Select(g => new
                {
                    g.Key.PageNo,
                    g.Key.FileId,
                    g.Key.PositionX,
                    g.Key.PositionY,
                    InitiatorId = g.First().userId,
                    AssigneeId = g.First().AssigneeId,
                    MessageCount = g.Count(x => !string.IsNullOrEmpty(x.Comment)),
                    LastMessage = g.OrderByDescending(x => x.CreatedAt).Select(x => x.Comment).FirstOrDefault(),
                    LastUpdated = g.Max(x => x.CreatedAt)
                })
            .OrderByDescending(b => b.LastUpdated)
            .ToListAsync();

        if (new1 != null && new1.Any())
        {
            return new ResponseType
            {
                StatusCode = StatusCodes.Status200OK,
                Message = "Overlay buttons retrieved successfully",
                Data = new1
            };
        }
        else
        {
            return new ResponseType
            {
                StatusCode = StatusCodes.Status404NotFound,
                Message = "Data not found",
                Data = new1,
            };
        }
    }
    #endregion

    #region update Document and add entry in document activity table
    public async Task UpdateDocumentAndAddDocumentActivityEntry(int documentId, string email, string assigneeEmail = "", string organizationName = "")
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        using (var _dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>())
        {
            var assignee = await _dbContext.Assignees.Where(a => (a.Email == assigneeEmail) && (a.OrganizationName == organizationName)).ToListAsync();
            var user = await _dbContext.Users.FirstOrDefaultAsync(u => u.Email == email);
            var primaryAssignee = assignee.FirstOrDefault(a => a.Role == "primary");
            var document = await _dbContext.Documents.FirstOrDefaultAsync(d => d.Id == documentId);

            if (user != null)
            {
                var userDoc = _dbContext.UserDocs.FirstOrDefault(ud => ud.DocmentId == documentId && ud.AssigneeId == null && ud.SignatoryIsRequired == true && ud.Role == "primary" && ud.IsSignatory == false);

                if (userDoc != null)
                {
                    userDoc.IsSignatory = true;
                    _dbContext.UserDocs.Update(userDoc);
                    await _dbContext.SaveChangesAsync();
                }

                if (document != null)
                {
                    var isFinished = CheckForSignatoryCompletition((int)document.TemplateId);
                    if (isFinished)
                    {
                        document.Status = "Finished";
                        _dbContext.Documents.Update(document);
                        await _dbContext.SaveChangesAsync();
                    }
                    else
                    {
                        document.Status = "Sent";
                        _dbContext.Documents.Update(document);
                        await _dbContext.SaveChangesAsync();
                    }
                }

                var documentActivity = new DocumentActivity()
                {
                    UserId = user.Id,
                    DocumentId = documentId,
                    ActivityType = "Signed",
                    Message = $"Document signed by {user.FirstName}",
                    Email = email,
                    IsLastAccessed = true,
                };

                var documentActivityInitiator = new DocumentActivity()
                {
                    UserId = user.Id,
                    DocumentId = documentId,
                    ActivityType = "Requested Signatory",
                    Message = $"Document signed by {document.InitiatorEmail}",
                    Email = document.InitiatorEmail,
                    IsLastAccessed = true,
                };
                await _dbContext.DocumentActivities.AddAsync(documentActivity);
                await _dbContext.DocumentActivities.AddAsync(documentActivityInitiator);
                await _dbContext.SaveChangesAsync();
            }
            else
            {
                if (primaryAssignee == null)
                {
                    throw new Exception(StatusCodes.Status404NotFound.ToString(), new Exception());
                }


                var UserDoc = _dbContext.UserDocs.FirstOrDefault(ud => (ud.DocmentId == documentId) && (ud.AssigneeId == primaryAssignee.Id) && (ud.Role == "primary"));
                if (UserDoc != null)
                {
                    UserDoc.IsSignatory = true;
                    _dbContext.UserDocs.Update(UserDoc);
                    await _dbContext.SaveChangesAsync();
                }
                if (document != null)
                {
                    var Assignees = await _dbContext.Assignees.Where(a => (a.OrganizationName == document.InitiateOrganizationName) && (a.Email == document.InitiatorEmail)).ToListAsync();
                    var isFinished = CheckForSignatoryCompletition((int)document.TemplateId);
                    if (isFinished)
                    {
                        document.Status = "Finished";
                        _dbContext.Documents.Update(document);
                        await _dbContext.SaveChangesAsync();
                    }
                    else
                    {
                        document.Status = "Sent";
                        _dbContext.Documents.Update(document);
                        await _dbContext.SaveChangesAsync();
                    }

                }

                var recepientEmails = "";
                foreach (var a in assignee)
                {
                    recepientEmails = recepientEmails + "," + a.Email;
                }
                var documentActivity = new DocumentActivity()
                {
                    AssigneeEmails = recepientEmails,
                    AssigneeId = primaryAssignee.Id,
                    DocumentId = documentId,
                    ActivityType = "Signed",
                    Message = $"Document signed by {primaryAssignee.Email}",
                    Email = primaryAssignee.Email,
                    IsLastAccessed = true,
                };

                await _dbContext.DocumentActivities.AddAsync(documentActivity);
                await _dbContext.SaveChangesAsync();

            }
        }
    }


    #endregion

}
