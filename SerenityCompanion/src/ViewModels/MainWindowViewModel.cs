/*
 * Drives the tray companion: it polls the local agent service, picks the device to talk to, and
 * turns menu events into device commands and HTTP calls. A one-shot timer starts
 * CheckServiceStatus on the UI dispatcher. That method reports the Windows service state, pings
 * the agent, selects a device over serial or Bluetooth, and publishes device capabilities and the
 * tooltip text. The chosen address lands in SelectedDeviceAddress, which every send below relies
 * on. PacketNotification unpacks replies and forwards an encrypted credential through
 * GetCredentialResponseEvent.
 */
using Prism.Events;
using Prism.Ioc;
using SerenityCompanion.AgentService;
using SerenityCompanion.Events;
using SerenityCompanion.Models;
using SerenityCompanion.Models.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using TransferService.Core.Interfaces;
using TransferService.Core.Models;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;
using DorlaDex.Common.Utilities;
using Consts = SerenityCompanion.Models.Consts;
using AvailableDevicesRequest = TransferService.VirtualChannel.Models.Models.AvailableDevicesRequest;
using AvailableDevicesReply = TransferService.VirtualChannel.Models.Models.AvailableDevicesReply;
using ConnectRequest = TransferService.VirtualChannel.Models.Models.ConnectRequest;
using ConnectReply = TransferService.VirtualChannel.Models.Models.ConnectReply;
using DeviceInfoRequest = TransferService.VirtualChannel.Models.Models.DeviceInfoRequest;
using DeviceInfoReply = TransferService.VirtualChannel.Models.Models.DeviceInfoReply;
using PingResponse = TransferService.VirtualChannel.Models.Models.PingResponse;
using GarraNorAckType = TransferService.Core.Enum.GarraNorAckType;

namespace SerenityCompanion.ViewModels
{
    public class MainWindowViewModel : BaseViewModel
    {
        private readonly IContainerProvider containerProvider;
        private readonly IEventAggregator eventAggregator;
        private readonly ILogger Logger;
        private readonly ITransferService transferService;
        /// <summary>
        /// One-shot timer: AutoReset is false, so it fires once and is restarted only after a
        /// failed ping or an outer exception. Polling therefore stops once the agent has answered
        /// successfully.
        /// </summary>
        private System.Timers.Timer CheckServiceStatusTimer;
        /// <summary>
        /// Zero means no device is chosen, and the activate, PIN and time handlers send nothing
        /// while it is 0; only CheckServiceStatus assigns it.
        /// </summary>
        private ulong SelectedDeviceAddress { get; set; }
        private string SelectedDeviceName { get; set; }
        private bool CancelReconnect { get; set; }
        /// <summary>
        /// Mirrors MenuStateChangeEvent; the Bluetooth readiness poll keeps waiting only while this
        /// is true.
        /// </summary>
        private bool MenuOpen { get; set; }
        /// <summary>
        /// Makes the automatic service start happen on the first completed status check only.
        /// </summary>
        private bool StartServiceIfStopped = true;
        private HttpUtils httpUtils;

        public MainWindowViewModel(IContainerProvider containerProvider, IEventAggregator ea, ILogger logger, ITransferService transferService)
        {
            this.containerProvider = containerProvider;
            this.eventAggregator = ea;
            this.Logger = logger;
            this.transferService = transferService;

            // Subscribed before anything is sent, so replies to later commands reach
            // PacketNotification.
            this.transferService.PacketNotification += PacketNotification;

            httpUtils = new HttpUtils(Logger);
            httpUtils.SetTimeout(5.0);

            CheckServiceStatusTimer = new System.Timers.Timer(2000);
            CheckServiceStatusTimer.AutoReset = false;
            CheckServiceStatusTimer.Elapsed += CheckServiceStatusTimer_Elapsed;
            // The first check runs 2000 ms after construction.
            CheckServiceStatusTimer.Start();

            eventAggregator.GetEvent<MenuStateChangeEvent>().Subscribe(onMenuStateChange);

            eventAggregator.GetEvent<CheckServiceStatusEvent>().Subscribe(onCheckServiceStatus);
            eventAggregator.GetEvent<ChangeServiceStateEvent>().Subscribe(onChangeServiceState);
            eventAggregator.GetEvent<ExitApplicationEvent>().Subscribe(onExitApplication);
            eventAggregator.GetEvent<ActivateEvent>().Subscribe(onActivate);
            eventAggregator.GetEvent<ChangePINEvent>().Subscribe(onChangePIN);
            eventAggregator.GetEvent<SyncTimeEvent>().Subscribe(onSyncTime);
            eventAggregator.GetEvent<CheckForUpdatesEvent>().Subscribe(OnCheckForUpdates);

            eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
            eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnect);

            eventAggregator.GetEvent<GetCredentialListEvent>().Subscribe(OnGetCredentialList);
            eventAggregator.GetEvent<GetCredentialEvent>().Subscribe(OnGetCredential);
        }

        private void CheckServiceStatusTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the check is posted to the WPF dispatcher;
            // during shutdown Application.Current may be null and the tick is skipped.
            Application.Current?.Dispatcher.BeginInvoke(() => CheckServiceStatus());
        }

        /// <summary>
        /// async void, so exceptions cannot reach a caller; the outer try/catch logs them and
        /// restarts the timer so polling resumes.
        /// </summary>
        private async void CheckServiceStatus()
        {
            try
            {
                bool menuOptionDisabled = false;
                bool serviceCanBeStarted = false;
                string serviceStatusDescription = "Unknown";
                string deviceName = "";
                bool canActivate = false;
                bool canSendCommandGarraNor = false;

                var serviceStatus = ServiceHelper.GetServiceControllerStatus(Consts.Endpoints.SerenityCompanionServiceName);
                // Running allows stop and Stopped allows start; any pending or paused state leaves
                // both false.
                menuOptionDisabled = serviceStatus == ServiceControllerStatus.Running;
                serviceCanBeStarted = serviceStatus == ServiceControllerStatus.Stopped;
                serviceStatusDescription = ServiceHelper.GetServiceStatusDescription(serviceStatus);

                ServiceStatus serviceSwitchStatus = new ServiceStatus()
                {
                    ServiceName = Consts.Endpoints.SerenityCompanionServiceName,
                    ServiceCanBeStopped = menuOptionDisabled,
                    ServiceCanBeStarted = serviceCanBeStarted,
                    ServiceStatusDescription = serviceStatusDescription,
                };

                eventAggregator.GetEvent<ServiceStatusChangeEvent>().Publish(serviceSwitchStatus);

                string command = "serenity/ping";
                var pingResponse = await this.httpUtils.HttpGet<PingResponse>(Consts.Endpoints.SerenityCompanionBaseUri + command);

                // Set the applications tooltip to Not Connected
                string serenityAppToolTip = "Torsarex Companion - Not Connected";

                if (pingResponse != null && pingResponse.Success)
                {
                    try
                    {
                        serenityAppToolTip = $"Torsarex Companion - {pingResponse.name} {pingResponse.version}";

                        ulong deviceAddress = 0;
                        string readerName = "";
                        if (pingResponse.commsType == CommsType.serial)
                        {
                            command = "serenity/getconnecteddevices";
                            var getConnectedDevicesRequest = new GetConnectedDevicesRequest();
                            var getConnectedDevicesReply = await this.httpUtils.HttpPost<GetConnectedDevicesRequest, GetConnectedDevicesReply>(getConnectedDevicesRequest, Consts.Endpoints.SerenityCompanionBaseUri + command);
                            if (getConnectedDevicesReply != null && getConnectedDevicesReply.Success && getConnectedDevicesReply.devices?.Count > 0)
                            {
                                // Among connected devices the lowest TransactionAckStatus wins,
                                // and only 0 or 5 is accepted. Example: connected devices with
                                // statuses 5 and 0 yield the 0 device, so canSendCommandGarraNor
                                // is true and canActivate is false. A lone device with status 5
                                // gives the reverse.
                                var finalDevice = getConnectedDevicesReply.devices.Where(x => x.Connected).OrderBy(x => x.TransactionAckStatus).FirstOrDefault();
                                if (finalDevice != null && finalDevice.Address > 0 && (finalDevice.TransactionAckStatus == (int)GarraNorAckType.Acknowledge || finalDevice.TransactionAckStatus == (int)GarraNorAckType.NeedActivation))
                                {
                                    canActivate = finalDevice.TransactionAckStatus == (int)GarraNorAckType.NeedActivation;
                                    canSendCommandGarraNor = finalDevice.TransactionAckStatus == (int)GarraNorAckType.Acknowledge;
                                    this.SelectedDeviceAddress = finalDevice.Address;
                                    deviceName = this.SelectedDeviceName = finalDevice.Name;
                                }
                            }
                        }
                        else if (pingResponse.commsType == CommsType.bluetooth)
                        {
                            command = "serenity/getavailabledevices";
                            var availableDevicesRequest = new AvailableDevicesRequest();
                            var availableDevicesReply = await this.httpUtils.HttpPost<AvailableDevicesRequest, AvailableDevicesReply>(availableDevicesRequest, Consts.Endpoints.SerenityCompanionBaseUri + command);
                            if (availableDevicesReply != null && availableDevicesReply.Success)
                            {
                                // Only a single device is taken. With zero or several,
                                // deviceAddress stays 0 and readerName stays empty, and the
                                // connect request below still goes out with those values.
                                if (availableDevicesReply.AvailableDevices.Count == 1)
                                {
                                    deviceAddress = availableDevicesReply.AvailableDevices[0].Address;
                                    readerName = availableDevicesReply.AvailableDevices[0].Name;
                                }
                            }

                            // Connect and send a discovery message, then poll the device info until the device is ready.
                            command = "serenity/connecttodevice";
                            var connectRequest = new ConnectRequest()
                            {
                                deviceAddress = deviceAddress,
                                readerName = readerName,
                                sendDiscoveryMessage = true,
                            };
                            await this.httpUtils.HttpPost<ConnectRequest, ConnectReply>(connectRequest, Consts.Endpoints.SerenityCompanionBaseUri + command);


                            bool deviceReady = false;
                            int tryCount = 0;
                            const int maxWaitTimeSeconds = 30;
                            // Polls at most 30 times with a one-second pause after each miss, so
                            // it waits about 30 seconds plus request time. It stops early when the
                            // menu closes, and it makes no poll at all if the menu is already
                            // closed.
                            while (!deviceReady && tryCount < maxWaitTimeSeconds && MenuOpen)
                            {
                                command = "serenity/getdeviceinfo";
                                var deviceInfoRequest = new DeviceInfoRequest()
                                {
                                    deviceAddress = deviceAddress,
                                };
                                var deviceInfoReply = await this.httpUtils.HttpPost<DeviceInfoRequest, DeviceInfoReply>(deviceInfoRequest, Consts.Endpoints.SerenityCompanionBaseUri + command);
                                // Ready means a nonzero address and a status of 0 or 5, the same
                                // rule as the serial path.
                                deviceReady = deviceInfoReply != null && deviceInfoReply.Address > 0 && (deviceInfoReply.TransactionAckStatus == (int)GarraNorAckType.Acknowledge || deviceInfoReply.TransactionAckStatus == (int)GarraNorAckType.NeedActivation);
                                if (deviceReady)
                                {
                                    canActivate = deviceInfoReply.TransactionAckStatus == (int)GarraNorAckType.NeedActivation;
                                    canSendCommandGarraNor = deviceInfoReply.TransactionAckStatus == (int)GarraNorAckType.Acknowledge;
                                    SelectedDeviceAddress = deviceAddress;
                                    deviceName = SelectedDeviceName = readerName;
                                }

                                if (!deviceReady)
                                {
                                    tryCount++;
                                    await Task.Delay(1000);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while selecting a device are logged here without restarting the
                        // timer, and the default capability values are still published below.
                        Logger.Error(ex);
                    }
                }
                else
                {
                    // Check again
                    CheckServiceStatusTimer.Start();
                }

                // Published on every pass, so a failed ping or an unselected device resets both
                // capability flags to false.
                DeviceInformation deviceInformation = new DeviceInformation()
                {
                    DeviceName = deviceName,
                    CanActivateGarraNor = canActivate,
                    CanSendCommandGarraNor = canSendCommandGarraNor,
                };

                eventAggregator.GetEvent<DeviceInformationEvent>().Publish(deviceInformation);

                eventAggregator.GetEvent<UpdateToolTipEvent>().Publish(serenityAppToolTip);

                // Runs only on the first pass: if the service was Stopped at that point it is
                // started once, and later stops are not undone automatically.
                if (StartServiceIfStopped)
                {
                    StartServiceIfStopped = false;

                    if (serviceCanBeStarted)
                    {
                        onChangeServiceState(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("PingAsync Exception " + ex.Message);
                CheckServiceStatusTimer.Start();
            }
        }

        public void Init()
        {
        }

        /// <summary>
        /// Only records the flag; it neither starts nor stops a check.
        /// </summary>
        private async void onMenuStateChange(bool menuOpen)
        {
            this.MenuOpen = menuOpen;
        }

        /// <summary>
        /// Runs the same check as the timer on request, without touching the timer.
        /// </summary>
        private async void onCheckServiceStatus()
        {
            Application.Current?.Dispatcher.BeginInvoke(() => CheckServiceStatus());
        }

        private async void onChangeServiceState(bool start)
        {
            try
            {
                await ChangeServiceStateAsync(start);
            }
            catch (Exception ex)
            {
                Logger.Error("onChangeServiceState exception " + ex.Message);
            }
        }

        private async Task ChangeServiceStateAsync(bool start)
        {
            if (start)
            {
                await AgentServiceClient.StartAsync();
            }
            else
            {
                await AgentServiceClient.StopAsync();
            }
        }

        /// <summary>
        /// Stops the agent service first and shuts down even if stopping fails; the shutdown is
        /// posted to the dispatcher, so it runs after the work already queued.
        /// </summary>
        private async void onExitApplication()
        {
            try
            {
                await ChangeServiceStateAsync(false);
            }
            catch (Exception ex)
            {
                Logger.Error("onExitApplication StopService exception " + ex.Message);
            }

            Application.Current?.Dispatcher.BeginInvoke(() => Application.Current?.Shutdown());
        }

        /// <summary>
        /// Builds the activation payload, wraps it in a packet for the SerenityCompanion endpoint
        /// and sends it to the selected device. With no device selected, nothing is sent or logged.
        /// onChangePIN and onSyncTime follow the same steps with their own payloads.
        /// </summary>
        private async void onActivate()
        {
            if (SelectedDeviceAddress > 0)
            {
                byte[] payload = TransferService.Core.Models.SerenityMessage.CreateBRIRETODeviceActivation(true);
                Packet packet = transferService.GetPacket(DeviceEndpointType.SerenityCompanion, payload, true);
                transferService.SendCommand(SelectedDeviceAddress, packet);
            }
        }

        private async void onChangePIN()
        {
            if (SelectedDeviceAddress > 0)
            {
                byte[] payload = TransferService.Core.Models.SerenityMessage.CreateChangePIN();
                Packet packet = transferService.GetPacket(DeviceEndpointType.SerenityCompanion, payload, true);
                transferService.SendCommand(SelectedDeviceAddress, packet);
            }
        }

        private async void onSyncTime()
        {
            if (SelectedDeviceAddress > 0)
            {
                byte[] payload = TransferService.Core.Models.SerenityMessage.CreateSetTime();
                Packet packet = transferService.GetPacket(DeviceEndpointType.SerenityCompanion, payload, true);
                transferService.SendCommand(SelectedDeviceAddress, packet);
            }
        }

        /// <summary>
        /// Checking for updates only opens a transfer connection to the selected device, the same
        /// as OnConnect.
        /// </summary>
        private async void OnCheckForUpdates()
        {
            await ConnectToDevice();
        }

        #region Transfer Service

        private async void OnConnect()
        {
            await ConnectToDevice();
        }

        /// <summary>
        /// Connects with a 30-second wait limit and no automatic reconnect, and only logs when no
        /// device is selected.
        /// </summary>
        public async Task ConnectToDevice()
        {
            if (SelectedDeviceAddress > 0)
            {
                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken token = cts.Token;

                var connectionSettings = new ConnectionSettings()
                {
                    deviceAddress = SelectedDeviceAddress,
                    readerName = SelectedDeviceName,
                    maxWaitTimeSeconds = 30,
                    reconnect = false,
                    cancellationToken = token
                };

                await transferService.ConnectToDevice(connectionSettings);
            }
            else
            {
                Logger.Info("No device selected");
            }
        }

        private void OnDisconnect()
        {
            DisconnectDevice();
        }

        public void DisconnectDevice()
        {
            if (SelectedDeviceAddress > 0)
            {
                transferService.DisconnectDevice(SelectedDeviceAddress);
            }
            else
            {
                Logger.Info("Unable to disconnect");
            }
        }

        /// <summary>
        /// Asks for all credentials. There is no address check here, so before a device is selected
        /// the packet goes to address 0.
        /// </summary>
        private void OnGetCredentialList()
        {
            byte[] payload = TransferService.Core.Models.SerenityMessage.CreateCMListCredentials("all");
            Packet packet = transferService.GetPacket(DeviceEndpointType.SerenityCompanion, payload, true);
            transferService.SendCommand(SelectedDeviceAddress, packet);
        }

        /// <summary>
        /// Forwards the RSA modulus and resource Id from CredentialManagerViewModel to the selected
        /// device; the reply comes back through PacketNotification.
        /// </summary>
        private void OnGetCredential(GetCredentialModel getCredentialModel)
        {
            byte[] publicKey = getCredentialModel.publicKey;
            string resourceId = getCredentialModel.resourceId;
            byte[] payload = TransferService.Core.Models.SerenityMessage.CreateCMGetCredential(publicKey, resourceId);
            Packet packet = transferService.GetPacket(DeviceEndpointType.SerenityCompanion, payload, true);
            transferService.SendCommand(SelectedDeviceAddress, packet);
        }

        /// <summary>
        /// A payload is unpacked first as MessageBase to read its type and sequence, and then again
        /// as the specific response type. Only the SerenityCompanion endpoint is handled.
        /// </summary>
        private void PacketNotification(PacketReceivedArgs e)
        {
            ulong deviceAddress = e.DeviceAddress;
            List<byte>? bytes = e.Payload?.ToList();
            DeviceEndpointType? deviceEndpointType = e.DeviceEndpointType;
            MessageBase? messageCommand = null;

            if (bytes != null && bytes.Count > 0)
            {
                messageCommand = MessageBaseHelper.UnpackMessage<MessageBase>(bytes.ToArray());
            }

            if (deviceEndpointType.HasValue)
            {
                switch (deviceEndpointType)
                {
                    case DeviceEndpointType.SerenityCompanion:
                        // A message is handled only when its MSeq matches
                        // MessageBaseHelper.MessageSequenceNumber, the last request sent. Example:
                        // with the counter at 7, MSeq 7 is handled, while MSeq 3 or 9 is logged as a
                        // mismatch. A null message is ignored.
                        Logger.Info($"Message Type: {messageCommand?.MessageType}");

                        // Only handle the message if it's not a replay message
                        if (messageCommand != null && messageCommand.MSeq == MessageBaseHelper.MessageSequenceNumber)
                        {
                            switch (messageCommand.MessageType)
                            {
                                case (int)TransferService.Core.Enum.MessageType.CMListCredentialsResponse:
                                    {
                                        var cmListCredentialsResponse = MessageBaseHelper.UnpackMessage<CMListCredentialsResponse>(bytes.ToArray());
                                        Logger.Info($"RECV CM List Credentials MSGID: {cmListCredentialsResponse.MessageType} MSEQ: {cmListCredentialsResponse.MSeq} TSEQ: {cmListCredentialsResponse.TSeq} Status: {cmListCredentialsResponse.Status}");

                                        // The credential list is only logged; nothing is published
                                        // for CredentialManagerViewModel.
                                        Logger.Info(cmListCredentialsResponse.ListCredentials);
                                        break;
                                    }
                                case (int)TransferService.Core.Enum.MessageType.CMGetCredentialResponse:
                                    {
                                        var cmGetCredentialResponse = MessageBaseHelper.UnpackMessage<CMGetCredentialResponse>(bytes.ToArray());
                                        
                                        // Only status 0 forwards the encrypted password; any other
                                        // status is dropped without a log entry.
                                        if(cmGetCredentialResponse.Status == 0)
                                        {
                                            eventAggregator.GetEvent<GetCredentialResponseEvent>().Publish(cmGetCredentialResponse.EncryptedPassword);
                                        }
                                        
                                        break;
                                    }
                            }
                        }
                        else if (messageCommand != null && messageCommand.MSeq > 0)
                        {
                            this.Logger.Error($"Sequence number does not match, expected {MessageBaseHelper.MessageSequenceNumber} but got {messageCommand.MSeq}");
                        }
                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Called when the window is about to close. Cleanup when you are finished.
        /// </summary>
        public override void OnClosing()
        {
        }
    }
}
