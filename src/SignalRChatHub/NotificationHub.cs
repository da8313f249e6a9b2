using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace e_signature_dotnet.SignalRChatHub
{
    // NotificationHelper sends to the group "user-{userId}"; each connection joins its user's group.
    [Authorize]
    public class NotificationHub : Hub
    {
        public override async Task OnConnectedAsync()
        {
            var userId = Context.User?.FindFirst("Uid")?.Value;
            if (!string.IsNullOrEmpty(userId))
            {
                await Groups.AddToGroupAsync(Context.ConnectionId, $"user-{userId}");
            }
            await base.OnConnectedAsync();
        }
    }
}
