/*
 * Returns one document's details for the calling user. It resolves the user's selected workspace
 * and timezone, then loads a non-deleted document of type 0 in that workspace. The document's
 * creation time comes back as raw local values plus pre-formatted date and time strings. Each
 * outcome is wrapped in a ResponseType carrying an HTTP-style status code.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using AutoMapper;
using e_signature_dotnet.Configurations.Constants;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.CustomHandlers;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Controllers.Sharable;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Services.Audit;
using e_signature_dotnet.src.Services.Notifications;
using e_signature_dotnet.src.Services.SignatureProviders.Devias;
using e_signature_dotnet.Utils;
using Google.Cloud.Storage.V1;
using iTextSharp.text.pdf;
using MailKit.Net.Smtp;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.IdentityModel.Tokens;
using MimeKit;
using Newtonsoft.Json;
using Serilog;
using static e_signature_dotnet.Configurations.Enums.EntityEnums;
using DotnetCoreUploadFiles.Configurations.Enums;


namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents(
        DbContextClass _dbContext,
        INotification _notification,
        IAudit _audit,
        IMapper _mapper,
        S3Storage _s3Storage,
        ISendGridEmailClient _sendGridEmailClient,
        TimezoneHelper _timezoneHelper,
        JwtTokenService _jwtToken
        ) : ControllerBase, IDocuments
    {

        /// <summary>
        /// Needs a valid JWT on the current request, since the user id comes from the token. The
        /// result is 200 with data, or 404 when there is no selected workspace or no matching
        /// document.
        /// </summary>
        public async Task<ResponseType> getDocumentById(int id)
        {
            int userId = _jwtToken.ExtractUserId();

            // Takes the first workspace row the user has marked as selected. Other workspaces the
            // user belongs to are not searched.
            UserWorkspace? usr = await _dbContext.UserWorkspaces
                 .Where(uw => uw.UserId == userId && uw.IsSelected == true)
                 .FirstOrDefaultAsync();

            // A user with no selected workspace cannot see any document, so this returns 404
            // before any document query runs.
            if (usr == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No workspace found, Please add a workspace first."
                };
            }

            // This id scopes the document lookup below. A document that exists under another
            // workspace yields the same 404 as a missing one.
            int workspaceid = usr.WorkspaceId;

            if (usr == null)
            {
                return new ResponseType
                {
                    StatusCode = 409,
                    Message = "No active workspace found, Please active one of your workspace.",
                };
            }

            User? user = await _dbContext.Users.Where(user => user.Id == userId).FirstOrDefaultAsync();

            // The timezone string found for the user and their active organization is used inside
            // the projection to shift CreatedAt into local time.
            string timezone = await TimezoneHelper.GetTimezone(userId, user.ActiveOrganizationId, _dbContext);

            // IgnoreQueryFilters lets assignees that the context's global filters would hide still
            // appear in the result. The query stays deferred and is composed into the document
            // projection rather than run here.
            var assigneesWithoutFilters = _dbContext.Assignees
                .Where(assignee => assignee.DocumentId == id)
                .IgnoreQueryFilters()
                .AsQueryable();

            // All four conditions must hold. A deleted document, one of another type, or one in a
            // different workspace is treated exactly like a missing id.
            IQueryable<Document> cfg = _dbContext.Documents
             .Include(d => d.Assignees)
             .Include(d => d.Attachments)

             .Where(d =>
                 d.Id == id &&
                 d.WorkspaceId == workspaceid &&
                 (int)d.Type == 0 &&
                 d.IsDeleted == false);

            // Both date and CreateAt are built from CreatedAt. Status is returned twice: as the
            // enum value and as its name.
            var documentQuery = cfg.Select(d => new
                                    {
                                        documentId = d.Id,
                                        documentTitle = d.Title,
                                        date = TimezoneHelper.ConvertToLocalTime(d.CreatedAt, timezone),
                                        status = d.Status,
                                        stringStatus = d.Status.ToString(),
                                        CreateAt = TimezoneHelper.ConvertToLocalTime(d.CreatedAt, timezone),
                                        assignees = assigneesWithoutFilters
                                            .Select(assignee => new
                                            {
                                                assignee.Id,
                                                assignee.Email,
                                                Status = assignee.Status.ToString(),
                                                assignee.Label
                                            })
                                            .ToList(),
                                        attachments = d.Attachments
                                            .Select(att => new
                                            {
                                                att.Id,
                                                att.Name
                                            })
                                    }).AsQueryable();


            // This executes the whole projection, including the assignee subquery, and yields null
            // when no row passed the filters.
            var documentDetails = await documentQuery.FirstOrDefaultAsync();

            if (documentDetails != null)
            {
                // Each setting falls back to the literal shown when the helper returns null. The
                // date pattern goes through ConvertToDotNetDateFormat before use, while the time
                // pattern is passed to ToString unchanged.
                string timezoneQuery = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                string dateFormatQuery = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                string timeFormatQuery = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                // Both values come from CreatedAt, so every updated field below matches its
                // created counterpart. For example, with time format "h:mm tt", a local time of
                // 14:05 gives timeOnly "2:05 PM", and fullDate is the converted date pattern, a
                // space, then that time.
                DateTime convertedDate = documentDetails.date;
                DateTime convertedUpdatedAt = documentDetails.CreateAt;

                return new ResponseType()
                {
                    StatusCode = 200,
                    Message = "Data found.",
                    Data = new
                    {
                        document = new
                        {
                            documentDetails.documentId,
                            documentDetails.documentTitle,
                            documentDetails.date,
                            documentDetails.status,
                            documentDetails.stringStatus,
                            documentDetails.CreateAt,
                            documentDetails.assignees,
                            documentDetails.attachments,
                            fullDate = convertedDate.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormatQuery) + " " + timeFormatQuery),
                            dateOnly = convertedDate.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormatQuery)),
                            timeOnly = convertedDate.ToString(timeFormatQuery),
                            updatedFullDate = convertedUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormatQuery) + " " + timeFormatQuery),
                            updatedDateOnly = convertedUpdatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormatQuery)),
                            updatedTimeOnly = convertedUpdatedAt.ToString(timeFormatQuery)
                        }
                    }
                };
            }
            else
            {
                // Data is left null here, so callers must check StatusCode before reading it.
                return new ResponseType()
                {
                    StatusCode = 404,
                    Message = "Data not found.",
                    Data = default,
                };
            }
        }
    }
}
