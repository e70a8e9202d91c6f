/*
 * Runs a daily batch while the host is up. StartAsync sets a timer that fires at once and then
 * every 24 hours. Each run opens its own DI scope and calls, in order, ApplyPaymentsCCTPlanCuotas
 * with today's date, RecoverInvoicesLost and GetEnquiriesToExpire, all on that scope's
 * DataContext. StopAsync halts the timer and Dispose releases it.
 */
using Application.DTOs;
using Application.Interfaces;
using Application.ScheduledTasks;
using Application.Settings;
using Application.Toolbox;
using Domain;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Persistence;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Application
{
    public class TimedHostedService : IHostedService, IDisposable
    {
        /// <summary>
        /// Counts runs for the log; it is changed only through Interlocked, because timer callbacks
        /// run on thread-pool threads and can overlap.
        /// </summary>
        private int executionCount = 0;
        private readonly ILogger<TimedHostedService> _logger;
        private Timer _timer;
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly IOptions<DocsSettings> _docSettings;
        private readonly IOptions<Signbox> _signbox;
        private readonly IWebHostEnvironment _env;
        private readonly IMailService _mailService;
        public TimedHostedService(ILogger<TimedHostedService> logger, IServiceScopeFactory scopeFactory, IOptions<DocsSettings> docSettings,
        IOptions<Signbox> signbox, IWebHostEnvironment env, IMailService mailService)
        {
            _logger = logger;
            _scopeFactory = scopeFactory;
            _docSettings = docSettings;
            _signbox = signbox;
            _env =env;
            _mailService = mailService;
        }

        public Task StartAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Timed Hosted Service running.");

            // A due time of zero runs the first batch right at start-up; a run longer than the
            // period can overlap the next one.
            _timer = new Timer(DoWork, null, TimeSpan.Zero,
                TimeSpan.FromHours(24));

            return Task.CompletedTask;
        }

        private void DoWork(object state)
        {
            var count = Interlocked.Increment(ref executionCount);
            _logger.LogInformation("Timed Hosted Service is working. Count: {Count}", count);

            ToolBoxHelper toolBoxHelper = new ToolBoxHelper();
            // The service lives as long as the host, so each run gets a fresh scope and
            // DataContext, which are disposed when the using block ends.
            using (var scope = _scopeFactory.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<DataContext>();

                CCTPlanCuotasQuerys cctQuerys = new CCTPlanCuotasQuerys(context);
                cctQuerys.ApplyPaymentsCCTPlanCuotas(toolBoxHelper.todayDate());

                RecoverInvoices recoverInvoices = new RecoverInvoices(context, _signbox, _docSettings);
                recoverInvoices.RecoverInvoicesLost();

                // A mail that cannot be sent is logged; thrown out of the timer, it would end the program.
                try { new NotifiedEnquiryExpired(context, _env, _mailService).GetEnquiriesToExpire().GetAwaiter().GetResult(); }
                catch (Exception ex) { _logger.LogError(ex, "Agreements to expire not notified."); }
            }
        }

        public Task StopAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Timed Hosted Service is stopping.");

            // An infinite due time stops further callbacks without disposing the timer; the ?.
            // covers a stop that comes before StartAsync has set the timer.
            _timer?.Change(Timeout.Infinite, 0);

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
