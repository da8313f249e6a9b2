/*
 * Dashboard contract: activity feed, stats filtered by a type string and a date range, renewals,
 * workspace chats, message removal and card reordering. The from and to dates are nullable, so
 * either bound may be left out.
 */
using System.Threading.Tasks;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http;
using System;
using e_signature_dotnet.src.DTO.DashboardDto;
using System.Collections.Generic;

namespace e_signature_dotnet.Services.DashboardServices
{
    public interface IDashboardServices
    {
        Task<ResponseType> GetActivities();
        Task<ResponseType> GetDashBoardStats(string type, DateTime? from, DateTime? to);
        Task<ResponseType> GetRenewalsAsync();
        Task<ResponseType> GetDashBoardChats(int activeWorkspaceId);
        Task<ResponseType> RemoveChat(int messageId);
        Task<ResponseType> UpdateCardIndexing(int orgId, List<UpdateCardIndexingDto> dto);
    }
}
