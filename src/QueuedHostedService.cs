/*
 * Runs queued work items in the background for the life of the host. ExecuteAsync hands control to
 * BackgroundProcessing, which takes each item from the IBackgroundTaskQueue and awaits it with the
 * stopping token, one item at a time.
 */
using Application.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Application
{
    public class QueuedHostedService : BackgroundService
    {
        private readonly ILogger<QueuedHostedService> _logger;

        public QueuedHostedService(IBackgroundTaskQueue taskQueue, ILogger<QueuedHostedService> logger)
        {
            TaskQueue = taskQueue;
            _logger = logger;
        }
        public IBackgroundTaskQueue TaskQueue { get; }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation(
                $"Queued Hosted Service is running. blah blah blah Blah blah blah " + "Tap W to add a work item to the background queue. blah blah blah");

            // The loop in BackgroundProcessing ends only when stoppingToken is cancelled; the
            // delay loop below runs after it returns.
            await BackgroundProcessing(stoppingToken);

            while (!stoppingToken.IsCancellationRequested)
            {
                _logger.LogDebug($"\n\n\n\n\n\n se esta realizando la tarea");
                Console.WriteLine($"\n\n\n\n\n probando jeje");
                await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken);
            }
        }

        private async Task BackgroundProcessing(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                Console.WriteLine("\n\n\n\n\n\n\n executing taks");
                var workItem = await TaskQueue.DequeueAsync(stoppingToken);

                try
                {
                    // Items run one after another, so a slow item holds up the rest of the queue.
                    await workItem(stoppingToken);
                }
                catch (Exception ex)
                {
                    // An item's exception is logged and the loop goes on, so one failing item does
                    // not stop the service.
                    _logger.LogError(ex,
                        "Error occurred executing {WorkItem}.", nameof(workItem));
                }
            }
        }

        public override async Task StopAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Queued Hosted Service is stopping.");

            // base.StopAsync cancels the token handed to ExecuteAsync, which ends the processing
            // loop.
            await base.StopAsync(stoppingToken);
        }
    }
}
