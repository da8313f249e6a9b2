/*
 * Lists the comment markers on one document that pass between an initiator and a set of assignees,
 * in either direction. Matching overlay rows are grouped by file, page and position, so each group
 * is one marker with its message count, latest comment and last activity time. Markers come back
 * newest activity first, wrapped in a response with a status code.
 */
#nullable disable
using AutoMapper;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.PublicDocumentDto;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.Json;
using System.Threading.Tasks;



namespace e_signature_dotnet.Repositories.PublicDocument;

public partial class PublicDocumentRepo : IPublicDocumentRepo
{
    #region Get All Overlay
    public async Task<ResponseType> GetDocumentCommentsOverlay(DocumentGetPublicCommentOverlay docCommentDto)
    {
        // The AssigneeIds list takes precedence when it is non-empty, and the single AssigneId is
        // only a fallback; if neither is given the list stays empty, no row can match, and the
        // method returns 404.
        List<int> assigneeIds = new List<int>();
        if (docCommentDto.AssigneeIds != null && docCommentDto.AssigneeIds.Any())
        {
            assigneeIds = docCommentDto.AssigneeIds;
        }
        else if (docCommentDto.AssigneId != null)
        {
            assigneeIds.Add((int)docCommentDto.AssigneId);
        }

        // A row matches when the initiator sent it to a listed assignee or a listed assignee sent
        // it to the initiator. For example, two comments at the same file, page, X and Y form one
        // group with MessageCount 2; a row with an empty comment still joins the group but is not
        // counted.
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
            // An empty result is reported as 404, with the empty list still returned as Data.
            return new ResponseType
            {
                StatusCode = StatusCodes.Status404NotFound,
                Message = "Data not found",
                Data = new1,
            };
        }
    }
    #endregion


}
