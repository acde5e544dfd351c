using System.IO;
using System.Windows;
using DorlaDex.Common.Utilities;
using Prism.Events;
using Prism.Ioc;
using SerenityCompanion.ViewModels;
using TransferService.Core.Interfaces;
using Unity;

namespace SerenityCompanion
{
    /// <summary>
    /// The tray companion: the logger, the event aggregator, the container and the companion
    /// client transport (active, so it polls the agent), then the main view model and its tray icon.
    /// </summary>
    public partial class App : Application
    {
        private TrayIcon trayIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var logger = new DorlaDex.Common.Loggers.SeriLog.Logger();
            logger.Configure(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorlaDex Systems", "Serenity Companion", "Logs", "app.txt"));

            var container = new UnityContainer();
            container.RegisterInstance<ILogger>(logger);
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<ITransferService>(new DorlaDex.Common.TransferService.SerenityCompanion.TransferServiceImpl(logger) { IsActive = true });
            container.RegisterInstance<IContainerProvider>(new UnityContainerProvider(container));

            trayIcon = new TrayIcon(container.Resolve<MainWindowViewModel>(), container);
            trayIcon.ForceCreate(false);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            trayIcon?.Close();
            base.OnExit(e);
        }
    }
}
