/*
 * Builds the service settings from an IConfiguration. The constructor stores the configuration and
 * logger, then runs PopulateConfig, which reads the endpoints and the TX delay, logs them and sets
 * ConfigReady.
 */
using DorlaDex.Common.TransferService.Core.Models;
using Microsoft.Extensions.Configuration;
using TransferService.Core.Interfaces;
using DorlaDex.Common.Utilities;

namespace SerenityCompanionService
{
	public class ServiceConfig : DorlaDex.Common.TransferService.Core.Models.ServiceConfig, IServiceConfig
	{
		private IConfiguration config { get; set; }
		private ILogger Logger { get; set; }

		public bool ConfigReady { get; set; }
		public string PingEndpoint { get; set; }

		public ServiceConfig(IConfiguration config, ILogger logger)
		{
			this.config = config;
			this.Logger = logger;

			PopulateConfig();
		}

		public void PopulateConfig()
		{
			this.Logger.Info(nameof(PopulateConfig));

			// With a null configuration the inherited properties keep their defaults, yet
			// ConfigReady is still set true.
			if (config != null)
			{
				// Keys are the property names, so the setting must be named exactly
				// "PingEndpoint".
				PingEndpoint = config.GetValue<string>(nameof(PingEndpoint));
				TerminalServiceEndpoint = config.GetValue<string>(nameof(TerminalServiceEndpoint));
				TerminalActivateServiceEndpoint = config.GetValue<string>(nameof(TerminalActivateServiceEndpoint));
				// GetValue<int> yields 0 when the key is absent.
				TXDelayMS = config.GetValue<int>(nameof(TXDelayMS));
			}

			Logger.Info(nameof(TerminalServiceEndpoint) + " "+ TerminalServiceEndpoint);
			Logger.Info(nameof(TerminalActivateServiceEndpoint) + " " + TerminalActivateServiceEndpoint);
			Logger.Info($"{nameof(TXDelayMS)} {TXDelayMS}");

			ConfigReady = true;
		}
	}
}
