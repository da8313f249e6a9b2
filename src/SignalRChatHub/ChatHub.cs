using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace e_signature_dotnet.SignalRChatHub
{
    // Document status changes ("DocStatusUpdated") go to every connection.
    [Authorize]
    public class ChatHub : Hub
    {
    }
}
