/*
 * Builds configuration, registers the logger, transfer service, companion service and
 * ServiceConfig in a Unity container, points the logger at a log file, then runs a host with
 * Worker as its hosted service and Unity as its service provider. The logger is resolved and
 * configured before the host is built, so anything resolving it later gets the already configured
 * singleton.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System;
using Unity;
using Unity.Microsoft.DependencyInjection;
using DorlaDex.Common.TransferService.BluetoothLE;
using TransferService.Core.Interfaces;
using DorlaDex.Common.Utilities;

namespace SerenityCompanionService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // With optional set, a missing appsettings.json gives empty configuration instead of
            // an exception, and reloadOnChange re-reads the file when it is edited.
            IConfigurationBuilder builder = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
            IConfiguration config = builder.Build();

            var container = new UnityContainer();

            container.RegisterSingleton<ILogger, Logger>();
            container.RegisterSingleton<ITransferService, DorlaDex.Common.TransferService.BluetoothLE.TransferServiceImpl>();
            container.RegisterSingleton<ISerenityCompanionService, SerenityCompanionService>();
            // One ServiceConfig, whether asked for by its class (the service) or its interface.
            container.RegisterSingleton<ServiceConfig>();
            container.RegisterType<IServiceConfig, ServiceConfig>();
            container.RegisterInstance(config);

            // On a typical Windows install this gives C:\ProgramData\DorlaDex Systems\Serenity
            // Companion\Logs\log.txt.
            string logPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DorlaDex Systems", "Serenity Companion", "Logs", "log.txt");
            var logger = container.Resolve<ILogger>();
            logger.Configure(logPath);
            logger.Info("Base Path " + AppDomain.CurrentDomain.BaseDirectory);

            IHostBuilder hostBuilder = Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .ConfigureServices((hostContext, services) =>
                {
                    services.AddHostedService<Worker>();
                })
                .UseUnityServiceProvider(container);

            // Run blocks until the host shuts down, for example when the Windows service is
            // stopped.
            hostBuilder.Build().Run();
        }
    }
}
