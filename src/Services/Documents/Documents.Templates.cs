/*
 * Lists the template documents of the user's selected workspace as one page of results, with
 * optional text or date filtering, sorting and local-time formatting. The method resolves the
 * workspace and timezone, builds an Entity Framework query limited to templates that are not
 * deleted, and narrows it with at most one text filter. It then projects and orders the rows and
 * loads the whole result into memory. The date range filter, counting and paging all run on that
 * in-memory list, so totals and page counts reflect every filter.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Net.Mail;
using e_signature_dotnet.Models;
using e_signature_dotnet.DTO;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Hangfire.Annotations;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon;
using MimeKit;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Headers;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.IO.Compression;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Document = e_signature_dotnet.Models.Document;
using Microsoft.AspNetCore.Http.Features;
using e_signature_dotnet.src.Services;
using Microsoft.AspNetCore.Authorization;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        public async Task<ResponseType> GetTemplateAsync(GetTemplateViewDto dto)
        {
            var userId = _jwtToken.ExtractUserId();

            // Takes the first workspace link the user has marked as selected; with none, the
            // method stops with 409 before any document query runs.
            var workspace = await _dbContext.UserWorkspaces
                .Where(uw => uw.UserId == userId && uw.IsSelected)
                .FirstOrDefaultAsync();

            if (workspace == null)
                return new ResponseType
                {
                    StatusCode = 409,
                    Message = "No active workspace found, Please activate one of your workspaces."
                };

            var workspaceId = workspace.WorkspaceId;

            var data = await _dbContext.Users.FirstOrDefaultAsync(x => x.Id == userId);

            // This timezone feeds the projected date and UpdatedDate fields, and so the in-memory
            // date range filter. The formatted strings further down use a separate timezone read
            // from _timezoneHelper.
            var Timezone = await e_signature_dotnet.Utils.TimezoneHelper.GetTimezone(userId, data.ActiveOrganizationId, _dbContext);

            var query =
                _dbContext.Documents
                    .IgnoreQueryFilters()
                    .Include(d => d.Assignees)
                    .Include(d => d.UpdatedBy)
                    .Include(d => d.Creator)
                    .Include(d => d.Initiator)
                    .Include(d => d.Workspace)
                    .ThenInclude(w => w.Organization)
                    .ThenInclude(o => o.User)
                    .Where(d =>
                        d.WorkspaceId == workspaceId &&
                        d.Type == e_signature_dotnet.Configurations.Enums.DocumentType.Template &&
                        !d.IsDeleted
                    );

            // A text filter applies only when both FilterBy and Name are non-blank; an
            // unrecognised FilterBy value leaves the query unfiltered.
            if (!string.IsNullOrWhiteSpace(dto.FilterBy))
            {
                if (!string.IsNullOrWhiteSpace(dto.Name))
                {
                    // The search text is trimmed and lowercased, and each column is lowercased
                    // too, so matching ignores case. For example, " Smith " becomes the pattern
                    // %smith%.
                    var Name = dto.Name.Trim().ToLower();
                    switch (dto.FilterBy.ToLower())
                    {
                        case "name":
                            query = query.Where(d =>
                                EF.Functions.Like(d.Title.ToLower(), $"%{Name}%")
                            );
                            break;
                        case "email":
                            query = query.Where(d =>
                                EF.Functions.Like(d.Initiator.Email.ToLower(), $"%{Name}%")
                            );
                            break;
                        case "creator":
                            // Full names are matched as FirstName + " " + LastName, so a search
                            // such as "ann lee" can span both name parts.
                            query = query.Where(d =>
                                EF.Functions.Like((d.Creator.FirstName + " " + d.Creator.LastName).ToLower(), $"%{Name}%")
                            );
                            break;
                        case "initiator":
                            query = query.Where(d =>
                                EF.Functions.Like((d.Initiator.FirstName + " " + d.Initiator.LastName).ToLower(), $"%{Name}%")
                            );
                            break;
                        case "updatedbyname":
                            query = query.Where(d =>
                                EF.Functions.Like((d.UpdatedBy.FirstName + " " + d.UpdatedBy.LastName).ToLower(), $"%{Name}%")
                            );
                            break;
                        // Unlike the other cases, this one compares the last-update date rather
                        // than a text column, using the raw untrimmed Name. If parsing fails, no
                        // filter is added and every template is returned.
                        case "date":
                            if (DateTime.TryParse(dto.Name, out DateTime parsedDate))
                            {
                                query = query.Where(d => d.UpdatedAd.HasValue && d.UpdatedAd.Value.Date == parsedDate.Date);
                            }
                            break;
                    }
                }
            }

            var initialDocumentData =
                query.Select(d => new
                {
                    documentId = d.Id,
                    documentTitle = d.Title,
                    date = TimezoneHelper.ConvertToLocalTime(d.CreatedAt, Timezone),
                    creator = d.Creator,
                    CreatorName = d.Creator.FirstName + " " + d.Creator.LastName,
                    CreatorEmail = d.Creator.Email,
                    d.CreatedAt,
                    workspace = new
                    {
                        createdBy = d.Workspace.Organization.User.FirstName + " " + d.Workspace.Organization.User.LastName,
                        createdById = d.Workspace.Organization.UserId
                    },
                    initiator = d.Initiator,
                    InitiatorName = d.Initiator.FirstName + " " + d.Initiator.LastName,
                    InitiatorEmail = d.Initiator.Email,
                    assignees = d.Assignees
                        .OrderBy(a => a.Indexing)
                        .Select(a => a.Label)
                        .ToList(),
                    UpdatedByName = d.UpdatedBy.FirstName + " " + d.UpdatedBy.LastName,
                    UpdatedByEmail = d.UpdatedBy.Email,
                    UpdatedAt = d.UpdatedAd,
                    UpdatedDate = d.UpdatedAd.HasValue
                        ? TimezoneHelper.ConvertToLocalTime(d.UpdatedAd ?? DateTime.UtcNow, Timezone)
                        : d.UpdatedAd
                }).AsQueryable();

            // When SortBy is empty, or Order is None, results fall back to newest-created first.
            // An unrecognised SortBy with a real order applies no ordering at all, so row order is
            // not guaranteed.
            if (!string.IsNullOrEmpty(dto.SortBy))
            {
                if (dto.Order != SortOrder.None)
                {
                    var isDesc = dto.Order == SortOrder.Desc;

                    switch (dto.SortBy.ToLower())
                    {
                        case "name":
                            initialDocumentData = isDesc
                                ? initialDocumentData.OrderByDescending(x => x.documentTitle)
                                : initialDocumentData.OrderBy(x => x.documentTitle);
                            break;

                        case "creator":
                            initialDocumentData = isDesc
                                ? initialDocumentData.OrderByDescending(x => x.CreatorName)
                                : initialDocumentData.OrderBy(x => x.CreatorName);
                            break;

                        case "initiator":
                            initialDocumentData = isDesc
                                ? initialDocumentData.OrderByDescending(x => x.InitiatorName)
                                : initialDocumentData.OrderBy(x => x.InitiatorName);
                            break;

                        // Sorting by date uses the stored CreatedAt value rather than the
                        // converted local date.
                        case "date":
                            initialDocumentData = isDesc
                                ? initialDocumentData.OrderByDescending(x => x.CreatedAt)
                                : initialDocumentData.OrderBy(x => x.CreatedAt);
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    initialDocumentData = initialDocumentData.OrderByDescending(x => x.CreatedAt);
                }
            }
            else
            {
                initialDocumentData = initialDocumentData.OrderByDescending(x => x.CreatedAt);
            }

            // The query runs here and loads every matching template; everything below operates on
            // this in-memory list.
            var documentData = await initialDocumentData.ToListAsync();

            // The range filter applies only when both bounds are given. It is inclusive at both
            // ends on the date part, so equal From and To dates keep that whole local day.
            if (dto.FromDate.HasValue && dto.ToDate.HasValue)
            {
                var from = dto.FromDate.Value.Date;
                var to = dto.ToDate.Value.Date;

                documentData = documentData
                    .Where(x => x.date.Date >= from && x.date.Date <= to)
                    .ToList();
            }

            var recordsTotal = documentData.Count;

            // PageNo is zero-based, and this is the number of rows skipped. With 25 records and
            // PageSize 10: PageNo 1 skips 10 and returns rows 11 to 20, and hasNext is 25 > 20,
            // true. PageNo 2 returns the last 5, and hasNext is 25 > 30, false.
            var filteredrecords = dto.PageNo * dto.PageSize;

            var hasNext = recordsTotal > (filteredrecords + dto.PageSize);
            var hasPrevious = dto.PageNo > 0;

            // A page past the end, or a PageSize of zero, yields an empty list and therefore the
            // 404 response below.
            var data1 = documentData.Skip(filteredrecords).Take(dto.PageSize).ToList();

            if (data1.Any())
            {
                // Display settings come from _timezoneHelper, with fixed defaults when it returns
                // null. The date format passes through ConvertToDotNetDateFormat before use, while
                // the time format is used as given.
                var userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";

                var userDateFormat = _timezoneHelper.ConvertToDotNetDateFormat(_timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY");

                var userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                var documents = data1.Select(doc => new
                {
                    doc.documentId,
                    doc.documentTitle,
                    doc.date,
                    doc.creator,
                    doc.CreatorName,
                    doc.CreatorEmail,
                    doc.CreatedAt,
                    doc.workspace,
                    doc.initiator,
                    doc.InitiatorName,
                    doc.InitiatorEmail,
                    doc.assignees,
                    doc.UpdatedByName,
                    doc.UpdatedAt,
                    doc.UpdatedDate,
                    createdBy = doc.workspace.createdBy,
                    modifiedBy = doc.UpdatedByName,
                    modifiedByEmail = doc.UpdatedByEmail,
                    creator_date_local_format = TimezoneHelper.ConvertToLocalTime(doc.CreatedAt, userTimezone).ToString(userDateFormat),
                    creator_time_local_format = TimezoneHelper.ConvertToLocalTime(doc.CreatedAt, userTimezone).ToString(userTimeFormat),
                    modified_date_local_format = doc.UpdatedAt.HasValue ? TimezoneHelper.ConvertToLocalTime(doc.UpdatedAt.Value, userTimezone).ToString(userDateFormat) : null,
                    modified_time_local_format = doc.UpdatedAt.HasValue ? TimezoneHelper.ConvertToLocalTime(doc.UpdatedAt.Value, userTimezone).ToString(userTimeFormat) : null,
                    created_date_local_format = TimezoneHelper.ConvertToLocalTime(doc.CreatedAt, userTimezone).ToString(userDateFormat),
                    created_time_local_format = TimezoneHelper.ConvertToLocalTime(doc.CreatedAt, userTimezone).ToString(userTimeFormat),
                }).ToList();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Data found.",
                    Data = new
                    {
                        hasNext,
                        hasPrevious,
                        pageNo = dto.PageNo,
                        recordsTotal,
                        pageCount = (int)Math.Ceiling((double)recordsTotal / dto.PageSize),
                        documents
                    }
                };
            }
            else
            {
                // An empty page produces 404 even when matching templates exist on earlier pages.
                return new ResponseType { StatusCode = 404, Message = "Data not found." };
            }
        }
    }
}
