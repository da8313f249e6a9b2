/*
 * Runs a hosted loop that, once a day, finds documents whose video attachments have passed their
 * expiration time. It deletes those files from cloud storage and clears the video fields and
 * expiration date in the database. ExecuteAsync hands ProcessExpiredVideos to
 * RunExpirationTaskAsync, which calls it and then waits a day until the stopping token is
 * cancelled. Each pass opens its own DI scope, so the scoped DatabaseContext and storage services
 * last only for that pass. Errors raised once the services are resolved are logged, not thrown.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Services.GoogleCloudStorage;
using e_signature_dotnet.src.Utils.GoogleStorage;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.ServiceWorkers
{
    public class VideoExpirationWorker : BackgroundService
    {
        /// <summary>
        /// This is the root provider, so scoped services such as the DbContext are resolved from a
        /// new scope in each pass, not from here.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<VideoExpirationWorker> _logger;

        public VideoExpirationWorker(IServiceProvider serviceProvider, ILogger<VideoExpirationWorker> logger)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            var expirationTask = RunExpirationTaskAsync(
                processExpiredVideos: ProcessExpiredVideos,
                delay: TimeSpan.FromDays(1), // Run every 24 hours
                stoppingToken: stoppingToken
            );

            await expirationTask;
        }

        private async Task RunExpirationTaskAsync(Func<Task> processExpiredVideos, TimeSpan delay, CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // The first pass runs at startup. Each delay starts after a pass ends, so the time
                // between pass starts is one day plus the pass's own run time.
                await processExpiredVideos();
                // Cancellation during the wait makes Task.Delay throw OperationCanceledException,
                // which ends ExecuteAsync.
                await Task.Delay(delay, stoppingToken);
            }
        }

        private async Task ProcessExpiredVideos()
        {
            _logger.LogInformation("---------------- Video Expiration Service Started ------");

            using (var scope = _serviceProvider.CreateScope())
            {
                var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
                var googleStorage = scope.ServiceProvider.GetRequiredService<IGoogleStorage>();
                var googleCloudStorageService = scope.ServiceProvider.GetRequiredService<IGoogleCloudStorageService>();

                // The query takes documents whose expiration is at or before the current UTC time
                // and that have at least one non-empty video path. A document expiring at 09:00
                // UTC matches a pass at 10:00. A cleaned document has both paths empty and a null
                // date, so it is not picked up again.
                try
                {
                    // Get all documents with expired videos
                    var expiredDocuments = await dbContext.Documents
                        .Where(d => d.AttachmentVideoExpirationDate.HasValue
                                 && d.AttachmentVideoExpirationDate.Value <= DateTime.UtcNow
                                 && (!string.IsNullOrEmpty(d.AttachmentVideo) || !string.IsNullOrEmpty(d.AttachmentRecordedVideo)))
                        .ToListAsync();

                    _logger.LogInformation($"Found {expiredDocuments.Count} documents with expired videos");

                    // These entities are tracked by dbContext, so the changes made below are
                    // written by the single SaveChangesAsync after the loop.
                    foreach (var document in expiredDocuments)
                    {
                        // This catch is per document, so an error on one document is logged and
                        // the loop moves on to the rest.
                        try
                        {
                            // Delete AttachmentVideo from GCS
                            if (!string.IsNullOrEmpty(document.AttachmentVideo))
                            {
                                // A failed storage delete is only logged as a warning. The field
                                // is still cleared, so this path is not tried again on later
                                // passes.
                                try
                                {
                                    await googleCloudStorageService.DeleteFileAsync(document.AttachmentVideo);
                                    _logger.LogInformation("Deleted expired video from GCS: " + document.AttachmentVideo);
                                }
                                catch (Exception gcsEx)
                                {
                                    _logger.LogWarning("Failed to delete video " + document.AttachmentVideo + " from GCS: " + gcsEx.Message);
                                }

                                // Clear the property regardless of deletion success
                                document.AttachmentVideo = string.Empty;
                            }

                            // Delete AttachmentRecordedVideo from GCS
                            if (!string.IsNullOrEmpty(document.AttachmentRecordedVideo))
                            {
                                try
                                {
                                    await googleCloudStorageService.DeleteFileAsync(document.AttachmentRecordedVideo);
                                    _logger.LogInformation("Deleted expired recorded video from GCS: " + document.AttachmentRecordedVideo);
                                }
                                catch (Exception gcsEx)
                                {
                                    _logger.LogWarning("Failed to delete recorded video " + document.AttachmentRecordedVideo + " from GCS: " + gcsEx.Message);
                                }

                                // Clear the property regardless of deletion success
                                document.AttachmentRecordedVideo = string.Empty;
                            }

                            // Clear the expiration date
                            document.AttachmentVideoExpirationDate = null;

                            // At this point the document has no video paths and no expiration
                            // date, so it no longer matches the query.
                            _logger.LogInformation($"Processed expired videos for document ID: {document.Id}");
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError($"Error processing expired videos for document ID {document.Id}: {ex.Message}");
                        }
                    }

                    // Save all changes to database
                    if (expiredDocuments.Any())
                    {
                        // All changes from the loop are committed in one call. If it throws, the
                        // outer catch logs the error and none of the cleared fields are saved, so
                        // those documents match again on the next pass.
                        await dbContext.SaveChangesAsync();
                        _logger.LogInformation($"Successfully cleaned up {expiredDocuments.Count} expired videos");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error in VideoExpirationWorker: " + ex.Message);
                }
            }

            _logger.LogInformation("---------------- Video Expiration Service Completed ------");
        }
    }
}
