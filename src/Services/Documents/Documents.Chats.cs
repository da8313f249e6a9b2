/*
 * Builds a chat listing for the signed-in user by reading their id from the JWT and querying the
 * organizations they own. The result is nested as organization, then workspace, then document,
 * with a message count for each document. It returns a ResponseType carrying 404 when no
 * organization matches, 200 with the nested data, or 500 with the exception text.
 */
using System.Net;
using System.Security.Cryptography;
using Amazon.S3;
using AutoMapper;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using static System.Net.WebRequestMethods;
using File = System.IO.File;

using M = iTextSharp.text;

namespace e_signature_dotnet.src.Services.Documents;

public partial class Documents : ControllerBase, IDocuments
{
    public async Task<ResponseType> GetChats()
    {
        try
        {
            // The user id scopes the query, so only organizations whose UserId equals it are read.
            int userId = _jwtToken.ExtractUserId();

            // Organizations are kept if any workspace has a document with a non-null Group, of any
            // type. Workspaces and documents are kept only for Document-type items whose group has
            // at least one message. So an organization whose one Document has a group with zero
            // messages is still returned, with an empty Workspaces list.
            var documents = await _dbContext.Organizations
                                                    .Where(o => o.UserId == userId)
                                                    .Include(o => o.Workspaces).ThenInclude(o => o.Documents.Where(d => d.Type == DocumentType.Document))
                                                    .ThenInclude(d => d.Group).ThenInclude(g => g.Messages.Where(m => m.Group.Messages.Count() > 0))
                                                    .Where(o => o.Workspaces.Any(work => work.Documents.Any(doc => doc.Group != null)))
                                                    .Select(o => new
                                                    {
                                                        Id = o.Id,
                                                        Title = o.Name,
                                                        Workspaces = o.Workspaces.Where(o => o.Documents.Any(d => d.Type == DocumentType.Document && d.Group.Messages.Count() > 0)).Select(w => new
                                                        {
                                                            Id = w.Id,
                                                            Title = w.Title,
                                                            Documents = w.Documents.Where(d => d.Type == DocumentType.Document && d.Group.Messages.Count() > 0).Select(d => new
                                                            {
                                                                Id = d.Id,
                                                                Title = d.Title,
                                                                GroupMessagesCount = d.Group.Messages.Count(),
                                                            })
                                                        })
                                                    })
                                                    .ToListAsync();

            // Only an empty organization list gives 404. Organizations that survive with no
            // workspaces still lead to a 200 response.
            if (documents.Count() == 0)
            {
                return new ResponseType
                {
                    StatusCode = (int)HttpStatusCode.NotFound,
                    Message = "No chats found!",
                };
            }

            return new ResponseType
            {
                StatusCode = (int)HttpStatusCode.OK,
                Message = "Chats retrieved successfully.",
                Data = new { Organizations = documents, Files = 2 },
            };
        }
        catch (Exception ex)
        {
            // Any failure in token extraction or the query is turned into a 500 response carrying
            // the exception's message, not rethrown.
            return new ResponseType
            {
                StatusCode = (int)HttpStatusCode.InternalServerError,
                Message = ex.Message,
            };
        }
    }
}
