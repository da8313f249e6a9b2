/*
 * Builds one page of workspace documents for the token's user, filtered by an optional search
 * text, and wraps it in a ResponseType whose extra counters depend on dto.ListBy. The method first
 * resolves the workspace, the database user and, for a "sign" search, workflow detail ids. It then
 * runs a count query and a paged, projected query with the same filter. A local function trims
 * that page in memory to documents the user created or is a placeholder signer on. Finally a
 * switch on ListBy picks which counts to add, and the shared context _ctx is disposed in the
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using AutoMapper;
using e_signature_dotnet.Configurations;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DbContext;
using e_signature_dotnet.DTO;
using e_signature_dotnet.DTO.PlaceHolders;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Services.Background.BackgroundTaskExecutor;
using e_signature_dotnet.src.Services.Email;
using e_signature_dotnet.src.Services.UserWorkspaces;
using e_signature_dotnet.Utils;
using Hangfire;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Headers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MimeKit;
using Newtonsoft.Json.Linq;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        /// <summary>
        /// Get document detail list.
        /// </summary>
        public async Task<ResponseType> GetDocumentDetailList(GetDocumentViewDto dto)
        {
            // Requires a user resolved from the API token; without one the method returns status
            // code 498 before any database work is started.
            var user = await GetUserFromToken();
            if (user == null)
            {
                // Handle null user, return an appropriate response
                return new ResponseType { Status = false, Message = "Check API Token", StatusCode = 498 };
            }
            // Starts the workspace lookup, the user lookup and the optional workflow detail lookup
            // before awaiting any of them. Only the first non-deleted workspace row for the user
            // is used.
            var userWorkspacePromise = _ctx.UserWorkspace.Where(x => x.IsDeleted == 0 && x.UserId == user.UserId)
                .FirstOrDefaultAsync();
            var userPromise = GetUserById(user.UserId);
            // CheckWorkflowDetail runs only when ListBy is "sign" and a search is given; otherwise
            // an already completed task with an empty list keeps the WhenAll call below uniform.
            var workflowDetailIdsPromise = dto.ListBy == "sign" && dto.Search != null
                ? CheckWorkflowDetail(user.UserId, user.Email!)
                : Task.FromResult(new List<int>());

            // These awaits sit outside the try block, so an exception from any of the three
            // lookups reaches the caller without being logged or stored by the catch below. After
            // WhenAll the three awaits only read results that are already complete.
            await Task.WhenAll(userWorkspacePromise, userPromise, workflowDetailIdsPromise);
            var userWorkspace = await userWorkspacePromise;
            var dbUser = await userPromise;
            var workflowDetailIds = await workflowDetailIdsPromise;

            // Paging values come from the token user object; with neither set, the query returns
            // the first 30 rows (skip 0, take 30).
            var skipAmount = user.Skip ?? 0;
            var limitAmount = user.Limit ?? 30;
            try
            {
                // Both checks are inside the try, so the finally block still disposes _ctx on
                // these early 500 returns.
                if (userWorkspace == null)
                {
                    return new ResponseType
                    {
                        Status = false,
                        Message = ResponseMessages.UserWorkspaceNotFound,
                        StatusCode = 500,
                    };
                }

                if (dbUser == null)
                {
                    return new ResponseType
                    {
                        Status = false,
                        Message = ResponseMessages.UserNotFound,
                        StatusCode = 500,
                    };
                }

                // The wildcard is on both sides, so LIKE matches file names, restricted notes or
                // workflow emails that contain the search text. A null search still yields "%%",
                // but the IsNullOrEmpty check below bypasses the pattern in that case.
                string searchPattern = $"%{dto.Search}%"; // Create the search pattern
                // Applies the same filter as the page query but without Skip and Take, so it
                // reports every match in the workspace. For example, 45 matches with a limit of 30
                // give Count 45 and at most 30 rows. The filter does not check creator or signer.
                var count = await _ctx.Document.CountAsync(
                    x =>
                        x.IsDeleted == 0
                        && x.WorkspaceId == userWorkspace.WorkspaceId
                        && (
                            string.IsNullOrEmpty(dto.Search)
                            || EF.Functions.Like(x.FileName, searchPattern)
                            || EF.Functions.Like(x.RestrictedNote, searchPattern)
                            || x.WorkflowDetails.Any(y => EF.Functions.Like(y.Email, searchPattern))
                        )
                );

                // Rows are sorted by LastViewed, newest first, with UpdatedAt breaking ties, and
                // the sort runs before Skip and Take so pages stay in that order. Each row is
                // projected into an anonymous shape. Placeholders within a document are ordered by
                // descending PlaceHolderId, each with its signer entities.
                var contacts = await _ctx.Document.Where(x =>
                        x.IsDeleted == 0
                        && x.WorkspaceId == userWorkspace.WorkspaceId
                        && (
                            string.IsNullOrEmpty(dto.Search)
                            || EF.Functions.Like(x.FileName, searchPattern)
                            || EF.Functions.Like(x.RestrictedNote, searchPattern)
                            || x.WorkflowDetails.Any(y => EF.Functions.Like(y.Email, searchPattern))
                        )
                    )
                    .Include(x => x.WorkflowDetails)
                    .Include(x => x.CreatedByUser)
                    .Include(x => x.PlaceHolders)
                    .ThenInclude(x => x.PlaceHolderSigners)
                    .Include(x => x.DocumentSetting)
                    .OrderByDescending(x => x.LastViewed)
                    .ThenByDescending(x => x.UpdatedAt)
                    .Skip(skipAmount)
                    .Take(limitAmount)
                    .Select(document => new
                    {
                        document.DocumentId,
                        document.FileName,
                        document.OriginalFile,
                        document.No_Of_Pages,
                        CreatedByUser = new DirectoryObjects
                        {
                            Id = document.CreatedByUser!.UserId,
                            Name = document.CreatedByUser!.Name,
                            Email = document.CreatedByUser!.Email,
                            Phone = document.CreatedByUser!.Phone!,
                        },
                        document.Note,
                        document.RestrictedNote,
                        document.CreatedAt,
                        document.Status,
                        document.FileId,
                        document.LastViewed,
                        DocumentSetting = new DocumentSettingView
                        {
                            ReassignMode = document.DocumentSetting!.ReassignMode,
                            ReassignMaxAttempts = document.DocumentSetting!.ReassignMaxAttempts,
                            ReassignIntervalTime = document.DocumentSetting!.ReassignIntervalTime,
                            ReassignIntervalUnit = document.DocumentSetting!.ReassignIntervalUnit,
                            SendCopy = document.DocumentSetting!.SendCopy,
                            SendCopyList = document.DocumentSetting!.SendCopyList,
                            EnablePassword = document.DocumentSetting!.EnablePassword,
                            PasswordLength = document.DocumentSetting!.PasswordLength,
                            ExpirePassCode = document.DocumentSetting!.ExpirePassCode,
                            SignedCopyPassword = document.DocumentSetting!.SignedCopyPassword,
                        },
                        PlaceHolders = document.PlaceHolders.Select(placeholder => new
                        {
                            placeholder.PlaceHolderId,
                            placeholder.FixedName,
                            placeholder.Type,
                            Signers = placeholder.PlaceHolderSigners.ToList(),
                        })
                            .OrderByDescending(x => x.PlaceHolderId)
                            .ToList(),
                        document.WorkflowDetails,
                        document.ExpireDays,
                        document.ExpireAt,
                    }
                ).ToListAsync();

                // Local function over the loaded page that decides which documents the user may
                // see and maps them to DocumentResponse. It reads contacts, userWorkspace, dbUser
                // and dto from the enclosing method, so it must run after the page query above.
                List<DocumentResponse> ResponseDict(DocumentStatus? status)
                {
                    // Stays empty when ListBy is not one of the listed values, for example "all",
                    // "sign" or null. Then only documents created by the user pass the filter
                    // below, and every Color is null.
                    var userPlaceHolderSignerList = new List<GetPlaceHolderSignersDto>();

                    // For these ListBy values the signer list is filled from this user's signers on
                    // the documents of the page, matched by user id or email. Any document where
                    // the user is a placeholder signer is then kept.
                    var listForUser = new List<string> { "signed", "waiting", "declined", "created", "received" };

                    // List.Contains is a plain equality check, so a null or differently cased
                    // ListBy does not match and skips signer matching.
                    if (listForUser.Contains(dto.ListBy))
                    {
                        // Flattens every signer on every placeholder of the page and keeps those
                        // whose UserId equals the workspace's user or whose Email equals the
                        // database user's email. A user placed on two placeholders of one document
                        // yields two entries for that document.
                        userPlaceHolderSignerList = contacts.SelectMany(contact =>
                            contact.PlaceHolders.SelectMany(placeholder =>
                                placeholder.Signers.Where(signer =>
                                        signer.UserId == userWorkspace.UserId || signer.Email == dbUser.Email
                                    ).Select(signer => new GetPlaceHolderSignersDto
                                {
                                    Id = placeholder.PlaceHolderId,
                                    FixedName = placeholder.FixedName,
                                    Type = placeholder.Type,
                                    SignerId = signer.Id,
                                    UserId = signer.UserId,
                                    DocumentId = signer.DocumentId,
                                    Role = signer.Role,
                                    Email = signer.Email,
                                    FileId = signer.FileId,
                                    Height = signer.Height,
                                    Width = signer.Width,
                                    XPosition = signer.XPosition,
                                    YPosition = signer.YPosition,
                                    SignedOn = signer.SignedOn,
                                    Status = signer.Status,
                                    Note = signer.Note,
                                    CreatedAt = signer.CreatedAt,
                                    UpdatedAt = signer.UpdatedAt,
                                    TemplateId = signer.TemplateId,
                                    IsDeleted = signer.IsDeleted,
                                    Color = signer.Color,
                                })
                            )
                        ).ToList();
                    }

                    // This filter runs after paging, so a page can hold fewer rows than the limit
                    // while Count still reports all search matches. For example, if 30 rows are
                    // loaded and 8 were created by others without a signer match for this user, 22
                    // documents are returned.
                    var contactResponseList = contacts
                        .Where(y =>
                            userPlaceHolderSignerList.Any(x => x.DocumentId == y.DocumentId)
                            || y.CreatedByUser.Id == userWorkspace.UserId!
                        )
                        .Select(y => new DocumentResponse
                        {
                            DocumentId = y.DocumentId,
                            FileName = y.FileName,
                            OriginalFile = y.OriginalFile,
                            No_Of_Pages = y.No_Of_Pages,
                            Note = y.Note,
                            RestrictedNote = y.RestrictedNote,
                            CreatedByUser = y.CreatedByUser,
                            CreatedAt = y.CreatedAt,
                            Status = y.Status,
                            LastViewed = y.LastViewed,
                            FileId = y.FileId,
                            PlaceHolders = y.PlaceHolders.Select(e => new PlaceHolderResponse
                            {
                                Id = e.PlaceHolderId,
                                FixedName = e.FixedName,
                                Type = e.Type,
                                Signers = e.Signers.Select(
                                        signer => new DocumentWorkflowDetailResponse
                                        {
                                            Id = signer.Id,
                                            Name = signer.Name,
                                            Email = signer.Email,
                                            Phone = signer.Phone,
                                        }
                                    )
                                    .ToList(),
                            }).ToList(),
                            WorkflowDetails =
                                y.WorkflowDetails?.Select(e => new DocumentWorkflowDetailResponse
                                    {
                                        Id = e.Id,
                                        Name = e.Name,
                                        Email = e.Email,
                                        Phone = e.Phone,
                                    })
                                    .ToList() ?? new List<DocumentWorkflowDetailResponse>(),
                            DocumentSetting = y.DocumentSetting,
                            ExpireAt = y.ExpireAt,
                            ExpireDays = y.ExpireDays,
                            Color = userPlaceHolderSignerList
                                .FirstOrDefault(x => x.DocumentId == y.DocumentId)
                                ?.Color,
                        })
                        .ToList();

                    return contactResponseList;
                }

                // Built once here and shared by the "all", "sign" and "received" branches.
                var contactResponseList = ResponseDict(null);

                // A null ListBy, and any value not named in a case, falls through to default.
                switch (dto.ListBy)
                {
                    // Each counter below is a separate query awaited one after another on _ctx.
                    // The counters are not limited by the search text or by paging.
                    case "all":
                        // Total and the status counters count documents the user created in this
                        // workspace. Trash counts the user's documents with IsDeleted set to 1.
                        var total = await _ctx.Document.CountAsync(x =>
                            x.IsDeleted == 0
                            && x.WorkspaceId == userWorkspace.WorkspaceId
                            && x.CreatedBy == userWorkspace.UserId
                        );
                        var trash = await _ctx.Document.CountAsync(x =>
                            x.IsDeleted == 1
                            && x.WorkspaceId == userWorkspace.WorkspaceId
                            && x.CreatedBy == userWorkspace.UserId
                        );
                        // Counts placeholder signer rows rather than documents, and has no
                        // workspace condition. A user named on three placeholders across two
                        // documents therefore adds 3.
                        var received = await _ctx.PlaceHolderSigner.CountAsync(x =>
                            x.IsDeleted == 0
                            && (x.UserId == userWorkspace.UserId || x.Email == dbUser.Email)
                        );
                        var waiting = await _ctx.Document.CountAsync(x =>
                            x.IsDeleted == 0
                            && x.WorkspaceId == userWorkspace.WorkspaceId
                            && x.Status == DocumentStatus.WaitingForOthers
                            && x.CreatedBy == userWorkspace.UserId
                        );
                        var signed = await _ctx.Document.CountAsync(x =>
                            x.IsDeleted == 0
                            && x.WorkspaceId == userWorkspace.WorkspaceId
                            && x.Status == DocumentStatus.Completed
                            && x.CreatedBy == userWorkspace.UserId
                        );
                        var declined = await _ctx.Document.CountAsync(x =>
                            x.IsDeleted == 0
                            && x.WorkspaceId == userWorkspace.WorkspaceId
                            && x.Status == DocumentStatus.Declined
                            && x.CreatedBy == userWorkspace.UserId
                        );
                        var draft = await _ctx.Document.CountAsync(x =>
                            x.IsDeleted == 0
                            && x.WorkspaceId == userWorkspace.WorkspaceId
                            && x.Status == DocumentStatus.Draft
                            && x.CreatedBy == userWorkspace.UserId
                        );

                        var viewCount = new ViewCount
                        {
                            Total = total,
                            Draft = draft,
                            Waiting = waiting,
                            Signed = signed,
                            Received = received,
                            Trash = trash,
                            Declined = declined,
                        };

                        // Count is the unpaged search total from the first query, while Data holds
                        // only the creator or signer documents of the current page.
                        return new ResponseType
                        {
                            Status = true,
                            Message = "Document retrieved successfully",
                            StatusCode = 200,
                            Data = contactResponseList,
                            Count = count,
                            ViewCount = viewCount,
                        };
                    // Both counters cover only the returned page, not the whole workspace. For
                    // example, a page with one Declined document having two workflow details and
                    // one Draft document with a single signer gives ReassignCount 1 and
                    // WorkflowCount 1.
                    case "sign":

                        var reassignList =
                            contactResponseList?.Where(
                                y => y.Status == DocumentStatus.Declined || y.Status == DocumentStatus.Expired
                            ) ?? Enumerable.Empty<DocumentResponse>();

                        // The null-conditional comparisons are false when a list is missing, so
                        // such documents are not counted. Only the first placeholder's signers are
                        // checked.
                        var workflowData =
                            contactResponseList?.Where(y =>
                                y.WorkflowDetails?.Count > 1
                                || y.PlaceHolders?.FirstOrDefault()?.Signers?.Count > 1
                            ) ?? Enumerable.Empty<DocumentResponse>();
                        var viewsCount = new ViewCount
                        {
                            ReassignCount = reassignList.Count(),
                            WorkflowCount = workflowData.Count(),
                        };

                        return new ResponseType
                        {
                            Status = true,
                            Message = "Document retrieved successfully",
                            StatusCode = 200,
                            Data = contactResponseList,
                            ViewCount = viewsCount,
                        };
                    // Because this ListBy value fills the signer list, the remaining documents are
                    // ones where the user is a placeholder signer but not the creator.
                    case "received":
                        var filteredData = contactResponseList.Where(y =>
                            y.CreatedByUser.Id != userWorkspace.UserId!
                        );
                        // // / remove document created by user from filtered Data

                        return new ResponseType
                        {
                            Status = true,
                            Message = ResponseMessages.DocumentRetrieved,
                            StatusCode = 200,
                            Data = filteredData,
                        };

                    // Covers "signed", "waiting", "declined", "created", null and any other value.
                    // It rebuilds the list with ResponseDict and returns it without Count or
                    // ViewCount.
                    default:
                        var dataList = ResponseDict(DocumentStatus.Completed);
                        return new ResponseType
                        {
                            Status = true,
                            Message = ResponseMessages.DocumentRetrieved,
                            StatusCode = 200,
                            Data = dataList,
                        };
                }
            }
            catch (Exception e)
            {
                // Logs the exception and stores its message and stack trace as an Error row
                // through the same context before returning 500. If SaveChangesAsync itself
                // throws, that exception leaves the method after the finally block runs.
                _logger.LogError(e, "An error occurred while processing signed document.");
                _ctx.Error.Add(
                    new Error
                    {
                        Type = "GetDocumentDetailList",
                        ErrorMessage = e.Message,
                        StackTrace = e.StackTrace,
                    }
                );
                await _ctx.SaveChangesAsync();
                return new ResponseType
                {
                    Message = ResponseMessages.InternalServerError,
                    StatusCode = 500,
                    Status = false,
                };
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns and the catch
                // path, so _ctx cannot be used again after this method returns.
                await _ctx.DisposeAsync();
            }
        }
    }
}
