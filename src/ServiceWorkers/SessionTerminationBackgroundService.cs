/*
 * Runs a timer that calls TerminateSessionsAtMidnight as soon as the service starts and then every
 * minute while the host keeps it running. StartAsync creates the timer, StopAsync halts further
 * ticks without freeing it, and Dispose releases it.
 */
using Microsoft.AspNetCore.Mvc.Diagnostics;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Utils;
using e_signature_dotnet.Utils;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.ServiceWorkers
{
    public partial class SessionTerminationBackgroundService : IHostedService, IDisposable
    {
        private readonly ILogger<SessionTerminationBackgroundService> _logger;
        private Timer _timer;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private bool _isProcessing;

        public SessionTerminationBackgroundService(IServiceScopeFactory serviceScopeFactory, ILogger<SessionTerminationBackgroundService> logger)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Session Termination Background Service is starting.");
            // A due time of zero fires the first tick at once. The timer does not line ticks up
            // with midnight, so any time-of-day check must happen inside the callback.
            _timer = new Timer(TerminateSessionsAtMidnight, null, TimeSpan.Zero, TimeSpan.FromMinutes(1)); // Run every minute
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Session Termination Background Service is stopping.");
            // Setting the due time to Timeout.Infinite stops further callbacks but keeps the timer
            // object for Dispose. The null-conditional covers a stop with no earlier start.
            _timer?.Change(Timeout.Infinite, 0);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
