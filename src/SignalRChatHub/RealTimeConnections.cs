using System.Collections.Concurrent;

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

        /// <summary>
        /// No client connection is kept under an e-mail key in this version, so nothing is pushed;
        /// clients learn of completion through "DocStatusUpdated" on ChatHub.
        /// </summary>
        public Task SendToClient(string key, string messageType, object? data, object? from, object? to, int count)
        {
            return Task.CompletedTask;
        }
    }
}
