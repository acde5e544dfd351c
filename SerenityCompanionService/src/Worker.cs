/*
 * Ties the companion service to the host's lifetime. StartAsync logs a banner and calls Init
 * before base.StartAsync launches ExecuteAsync, and StopAsync calls Cleanup before base.StopAsync
 * cancels it. ExecuteAsync only logs a heartbeat once a minute until it is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using DorlaDex.Common.Utilities;

namespace SerenityCompanionService
{
	public class Worker : BackgroundService
	{
		private readonly ILogger Logger;
		private ISerenityCompanionService serenityCompanionService;

		public Worker(ILogger logger, ISerenityCompanionService serenityCompanionService)
		{
			this.Logger = logger;
			this.serenityCompanionService = serenityCompanionService;
		}

		public override async Task StartAsync(CancellationToken cancellationToken)
		{
			this.Logger.Info("");
			this.Logger.Info("----------------------------------------------");
			this.Logger.Info("Service Started");
			this.Logger.Info("----------------------------------------------");
			this.Logger.Info("");

			// Init runs synchronously before the base starts ExecuteAsync, so it finishes before
			// the first heartbeat; a null service skips it.
			if (serenityCompanionService != null)
			{
				serenityCompanionService.Init();
			}

			await base.StartAsync(cancellationToken);
		}

		public override async Task StopAsync(CancellationToken cancellationToken)
		{
			this.Logger.Info("");
			this.Logger.Info("----------------------------------------------");
			this.Logger.Info("Service Stopped");
			this.Logger.Info("----------------------------------------------");
			this.Logger.Info("");

			// Cleanup runs before the base cancels the loop, so a heartbeat can still be logged
			// during cleanup.
			if (serenityCompanionService != null)
			{
				serenityCompanionService.Cleanup();
			}

			await base.StopAsync(cancellationToken);
		}

		protected override async Task ExecuteAsync(CancellationToken stoppingToken)
		{
			while (!stoppingToken.IsCancellationRequested)
			{
				this.Logger.Info($"Serenity Companion Service running at: {DateTimeOffset.Now}");
				// Cancelling stoppingToken cuts the 60000 ms wait short by throwing, which ends
				// the loop without another log line.
				await Task.Delay(60000, stoppingToken);
			}
		}

		public override void Dispose()
		{
			base.Dispose();
		}
	}
}
