using System.Collections.Concurrent;
using e_signature_dotnet.SignalRChatHub;
using Microsoft.AspNetCore.SignalR;

namespace e_signature_dotnet.src.SignalRChatHub
{
    public static class MessageTypeConstants
    {
        public const string REALTIME_TO_NOTIFY_COMPLETION_DOCUMENT = "REALTIME_TO_NOTIFY_COMPLETION_DOCUMENT";
    }

    /// <summary>
    /// In-memory counts of completed documents per owner e-mail (then per document id), kept for
    /// the owner's client.
    /// </summary>
    public class RealTimeConnections
    {
        public static RealTimeConnections Instance { get; } = new RealTimeConnections();

        public NotificationStore notifications { get; } = new NotificationStore();

        public class NotificationStore
        {
            public ConcurrentDictionary<string, ConcurrentDictionary<int, int?>> DocsFinalizedForCompletion { get; } = new();
        }

        // Handed the hub's context at start; a user's NotificationHub connections join the group of
        // their e-mail.
        public IHubContext<NotificationHub>? HubContext { get; set; }

        public Task SendToClient(string key, string messageType, object? data, object? from, object? to, int count)
        {
            return HubContext?.Clients.Group(key).SendAsync(messageType, new { data, from, to, count }) ?? Task.CompletedTask;
        }
    }
}
