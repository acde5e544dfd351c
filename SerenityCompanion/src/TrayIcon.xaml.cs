/*
 * Connects the tray menu to the rest of the app only through the event aggregator taken from the
 * container, so menu items and the main view model never call each other directly. The constructor
 * subscribes to the view model's updates, and each handler wraps its work in Dispatcher.Invoke so
 * a publish from any thread changes the controls on the UI thread. Most menu handlers just publish
 * an event. The credential windows are the exception and are opened here. Close has to run at
 * exit.
 */
using System.Windows;
using H.NotifyIcon;
using Prism.Events;
using SerenityCompanion.Events;
using SerenityCompanion.Models;
using SerenityCompanion.ViewModels;
using Unity;

namespace SerenityCompanion
{
    /// <summary>
    /// The companion's tray icon (a blank placeholder image) and its menu: opening the menu starts
    /// the status check, each item publishes the event the main view model acts on, and the icon
    /// shows the tooltip, service status and device information the view model publishes.
    /// </summary>
    public partial class TrayIcon : TaskbarIcon
    {
        private readonly MainWindowViewModel viewModel;
        private readonly IUnityContainer container;
        private readonly IEventAggregator eventAggregator;

        public TrayIcon(MainWindowViewModel viewModel, IUnityContainer container)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            this.container = container;
            // Resolved once from the container. App registers a single aggregator instance, so the
            // view model and this icon share it.
            eventAggregator = container.Resolve<IEventAggregator>();
            // Lets the menu's XAML bindings reach the view model.
            DataContext = viewModel;

            eventAggregator.GetEvent<UpdateToolTipEvent>().Subscribe(toolTip => Dispatcher.Invoke(() => ToolTipText = toolTip));
            eventAggregator.GetEvent<ServiceStatusChangeEvent>().Subscribe(status => Dispatcher.Invoke(() =>
            {
                ServiceStatusItem.Header = $"Service {status.ServiceName}: {status.ServiceStatusDescription}";
                // Start and Stop enablement is taken as published rather than worked out here.
                StartServiceItem.IsEnabled = status.ServiceCanBeStarted;
                StopServiceItem.IsEnabled = status.ServiceCanBeStopped;
            }));
            eventAggregator.GetEvent<DeviceInformationEvent>().Subscribe(device => Dispatcher.Invoke(() =>
            {
                DeviceItem.Header = $"Device: {device.DeviceName}";
                ActivateItem.IsEnabled = device.CanActivateGarraNor;
                // Change PIN and Sync Time share one flag, CanSendCommandGarraNor, so they are
                // always enabled together.
                ChangePINItem.IsEnabled = device.CanSendCommandGarraNor;
                SyncTimeItem.IsEnabled = device.CanSendCommandGarraNor;
            }));
            eventAggregator.GetEvent<CredentialManagerActionEvent>().Subscribe(action => Dispatcher.Invoke(() => OpenAddCredential(action)));
        }

        private void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            // The open state is published before the status check is requested.
            eventAggregator.GetEvent<MenuStateChangeEvent>().Publish(true);
            eventAggregator.GetEvent<CheckServiceStatusEvent>().Publish();
        }

        private void OnMenuClosed(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<MenuStateChangeEvent>().Publish(false);
        private void OnConnect(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<ConnectEvent>().Publish();
        private void OnDisconnect(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<DisconnectEvent>().Publish();
        private void OnActivate(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<ActivateEvent>().Publish();
        private void OnChangePIN(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<ChangePINEvent>().Publish();
        private void OnSyncTime(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<SyncTimeEvent>().Publish();
        private void OnCheckForUpdates(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<CheckForUpdatesEvent>().Publish();
        private void OnStartService(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<ChangeServiceStateEvent>().Publish(true);
        private void OnStopService(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<ChangeServiceStateEvent>().Publish(false);
        private void OnExit(object sender, RoutedEventArgs e) => eventAggregator.GetEvent<ExitApplicationEvent>().Publish();

        private void OnCredentialManager(object sender, RoutedEventArgs e)
        {
            // Each click opens another modeless window with a view model resolved from the
            // container, so several can be open at once.
            new CredentialManagerWindow { DataContext = container.Resolve<CredentialManagerViewModel>() }.Show();
        }

        private void OpenAddCredential(CredentialManagerActionType action)
        {
            // Only Edit turns on edit mode. Every other action opens the dialog for adding.
            var addCredentialViewModel = new AddCredentialViewModel { EditMode = action == CredentialManagerActionType.Edit };
            // Init is called after EditMode is assigned.
            addCredentialViewModel.Init();
            var dialog = new AddCredentialWindow { DataContext = addCredentialViewModel };
            // In WPF, setting DialogResult on a window shown with ShowDialog closes it, so the
            // view model's close request ends the modal wait with its result.
            addCredentialViewModel.RequestClose += (_, dialogResult) => dialog.DialogResult = dialogResult;
            dialog.ShowDialog();
        }

        /// <summary>
        /// At the app's exit: the view model cleans up and the icon leaves the tray.
        /// </summary>
        public void Close()
        {
            // The view model cleans up before Dispose removes the icon from the tray.
            viewModel.OnClosing();
            Dispose();
        }
    }
}
