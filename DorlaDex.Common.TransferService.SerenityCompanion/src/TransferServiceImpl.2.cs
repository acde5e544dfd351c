/*
 * Adapts the ITransferService interface to a companion process reached over HTTP. Device
 * discovery, connection, Bluetooth adapter control and packet sending are forwarded to a
 * SerenityCompanionImpl instance, and each reply object is reduced to a plain value, or to false,
 * 0, an empty list or null when the reply is null. Incoming traffic is pulled rather than pushed:
 * a one-shot 500 ms timer polls the companion's checkpackets endpoint while IsActive is set and a
 * successful ConnectToDevice has selected a device address. Each polled packet goes to
 * OnProcessPacket, which reassembles its frames, dispatches on endpoint type and message type,
 * logs the message, answers device-initiated messages with a success acknowledgement through
 * GetPacket and SendCommand, and then raises PacketNotification. The poll steps share three pieces
 * of state: the selected address, the newest packet timestamp seen and the last reported
 * connection state.
 */
using SerenityCompanion.Models.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TransferService.Core.Enum;
using TransferService.Core.Interfaces;
using TransferService.Core.Models;
using DorlaDex.Common.Utilities;
using DorlaDex.Common.TransferService.Core.Models;
using NotificationArgs = DorlaDex.Common.TransferService.Core.Models.NotificationArgs;
using NotificationType = DorlaDex.Common.TransferService.Core.Enum.NotificationType;
using PacketReceivedArgs = DorlaDex.Common.TransferService.Core.Models.PacketReceivedArgs;
using DeviceEndpointType = DorlaDex.Common.TransferService.Core.Enum.DeviceEndpointType;
using GattServiceEndpointType = DorlaDex.Common.TransferService.Core.Enum.GattServiceEndpointType;
using IDevice = DorlaDex.Common.TransferService.Core.Interfaces.IDevice;
using Packet = DorlaDex.Common.TransferService.Core.Models.Packet;
using DeviceInfo = DorlaDex.Common.TransferService.Core.Models.DeviceInfo;
using UDPConnectionSettings = DorlaDex.Common.TransferService.Core.Models.UDPConnectionSettings;
using CancelTransactionAck = TransferService.Core.Models.CancelTransactionAck;
using ChangePINAck = TransferService.Core.Models.ChangePINAck;
using ChangePINResponse = TransferService.Core.Models.ChangePINResponse;
using CMDelCredentialAck = TransferService.Core.Models.CMDelCredentialAck;
using CMDelCredentialResponse = TransferService.Core.Models.CMDelCredentialResponse;
using CMGetCredentialAck = TransferService.Core.Models.CMGetCredentialAck;
using CMGetCredentialResponse = TransferService.Core.Models.CMGetCredentialResponse;
using CMListCredentialsAck = TransferService.Core.Models.CMListCredentialsAck;
using CMListCredentialsResponse = TransferService.Core.Models.CMListCredentialsResponse;
using CMNewCredentialAck = TransferService.Core.Models.CMNewCredentialAck;
using CMNewCredentialResponse = TransferService.Core.Models.CMNewCredentialResponse;
using CMSetCredentialAck = TransferService.Core.Models.CMSetCredentialAck;
using CMSetCredentialResponse = TransferService.Core.Models.CMSetCredentialResponse;
using DeviceActivationAck = TransferService.Core.Models.DeviceActivationAck;
using DeviceActivationResponse = TransferService.Core.Models.DeviceActivationResponse;
using GetDemoPinAck = TransferService.Core.Models.GetDemoPinAck;
using GetDemoPinResponse = TransferService.Core.Models.GetDemoPinResponse;
using GetDiscoveryEndpointAck = TransferService.Core.Models.GetDiscoveryEndpointAck;
using GetDiscoveryEndpointVersionAck = TransferService.Core.Models.GetDiscoveryEndpointVersionAck;
using GetOAuth2CredentialsAck = TransferService.Core.Models.GetOAuth2CredentialsAck;
using GetOAuth2CredentialsResponse = TransferService.Core.Models.GetOAuth2CredentialsResponse;
using GetPublicKeyAck = TransferService.Core.Models.GetPublicKeyAck;
using GetTransactionStateAck = TransferService.Core.Models.GetTransactionStateAck;
using GetWindowsCredentialsAck = TransferService.Core.Models.GetWindowsCredentialsAck;
using GetWindowsCredentialsResponse = TransferService.Core.Models.GetWindowsCredentialsResponse;
using KeyPressAck = TransferService.Core.Models.KeyPressAck;
using RequestScreenAck = TransferService.Core.Models.RequestScreenAck;
using SetIdleOffTimeAck = TransferService.Core.Models.SetIdleOffTimeAck;
using SetTimeAck = TransferService.Core.Models.SetTimeAck;
using SetWindowsCredentialsAck = TransferService.Core.Models.SetWindowsCredentialsAck;
using SetWindowsCredentialsResponse = TransferService.Core.Models.SetWindowsCredentialsResponse;
using CardPurchaseTransactionAck = TransferService.Core.Models.CardPurchaseTransactionAck;
using CardPurchaseTransactionResponse = TransferService.Core.Models.CardPurchaseTransactionResponse;
using TapAndPinDemoAck = TransferService.Core.Models.TapAndPinDemoAck;
using TapAndPinDemoResponse = TransferService.Core.Models.TapAndPinDemoResponse;
using MessageBase = TransferService.Core.Models.MessageBase;
using MessageBaseHelper = TransferService.Core.Models.MessageBaseHelper;
using SerenityMessage = TransferService.Core.Models.SerenityMessage;
using DemoMessage = TransferService.Core.Models.DemoMessage;
using ITransferService = TransferService.Core.Interfaces.ITransferService;

namespace DorlaDex.Common.TransferService.SerenityCompanion
{
    /// <summary>
    /// Transport implementation whose GetCommsType reports SERENITY_COMPANION. Many of the
    /// synchronous members wrap an async companion call in Task.Run and read Result. The calling
    /// thread therefore waits until the HTTP round trip finishes, and an exception from the call
    /// surfaces wrapped in an AggregateException.
    /// </summary>
    public class TransferServiceImpl : ITransferService
    {
        /// <summary>
        /// Logger passed in by the constructor and shared with HttpUtils and SerenityCompanionImpl.
        /// Every forwarded call logs its reply's Success flag at Info level, and nothing follows
        /// the method name in the log text when the reply is null.
        /// </summary>
        protected ILogger Logger;
        /// <summary>
        /// HTTP client used only by CheckPackets. The constructor sets its timeout and base URI
        /// before the poll timer starts.
        /// </summary>
        private HttpUtils httpUtils;

        /// <summary>
        /// Target of almost every forwarded call. It stays null if its constructor throws, because
        /// that exception is only logged.
        /// </summary>
        private SerenityCompanionImpl serenityCompanion;
        /// <summary>
        /// Drives CheckForPacketsTimer_Elapsed. The constructor explains why it is one-shot and how
        /// it is restarted.
        /// </summary>
        private System.Timers.Timer checkForPacketsTimer;
        /// <summary>
        /// Raised from the poll handler with DEVICE_DISCONNECTED when the companion reports that
        /// the selected device has gone from connected to not connected.
        /// </summary>
        public event DeviceNotificationHandler DeviceNotification;
        /// <summary>
        /// Raised by OnProcessPacket once for each packet it processes, after any acknowledgement
        /// for that packet has been sent.
        /// </summary>
        public event PacketNotificationHandler PacketNotification;
        public event StatusNotificationHandler StatusNotification;
        public event PacketErrorNotificationHandler PacketErrorNotification;
        /// <summary>
        /// Gates polling. While it is false the timer still ticks every 500 ms but no HTTP request
        /// is made. It starts false, so a consumer must set it before any packets are delivered.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Timestamp, in ticks, of the newest packet already consumed; it is sent as lastRequested
        /// in each checkpackets request. It starts at the construction time in UTC ticks and only
        /// moves forward, to the largest added value found in a reply.
        /// </summary>
        public long checkForPacketsLastRequested { get; set; }
        /// <summary>
        /// Connection state from the previous non-null poll reply, used to report a disconnect only
        /// on a change from true to false. It starts false, so a device that is already
        /// disconnected on the first poll raises no notification.
        /// </summary>
        public bool lastCheckForPacketsConnected { get; set; }
        /// <summary>
        /// Address of the device being polled; 0 means none. ConnectToDevice sets it when the
        /// companion reports a connection, DisconnectDevice resets it to 0, and the poll handler
        /// skips its request while it is 0.
        /// </summary>
        private ulong selectedDeviceAddress { get; set; }

        /// <summary>
        /// The order of steps matters. The HTTP client is configured and the companion created
        /// before the timer starts, because the first tick arrives about 500 ms later on a
        /// thread-pool thread and reads these fields.
        /// </summary>
        public TransferServiceImpl(ILogger logger)
        {
            Logger = logger;

            httpUtils = new HttpUtils(Logger);
            // Timeout and base URI both come from Consts.DataTransmission. CheckPackets posts a
            // relative path against this base.
            httpUtils.SetTimeout(Consts.DataTransmission.HttpClientTimeoutSeconds);
            httpUtils.SetApiEndpoint(Consts.DataTransmission.SerenityCompanionBaseUri);

            try
            {
                // A failure here is logged at Info and swallowed, so construction still succeeds
                // and the field keeps its null value.
                serenityCompanion = new SerenityCompanionImpl(logger);
            }
            catch (Exception ex)
            {
                Logger.Info(ex);
            }

            // This system is used when SerenityCompanion is the primary application
            // rather than using packets callbacks and sockets to communicate
            // we use a http poll request to check if there are incoming packets

            checkForPacketsTimer = new System.Timers.Timer(500);
            // With AutoReset false, each Start produces exactly one tick. The handler stops the
            // timer, awaits the poll and all packet processing, and only then starts it again.
            // Polls therefore never overlap, and the 500 ms gap runs from the end of one poll to
            // the start of the next.
            checkForPacketsTimer.AutoReset = false;
            checkForPacketsTimer.Elapsed += CheckForPacketsTimer_Elapsed;
            // On the first poll, only packets the companion reports as added after this moment are
            // asked for.
            checkForPacketsLastRequested = DateTime.UtcNow.Ticks;
            checkForPacketsTimer.Start();
        }

        /// <summary>
        /// Declared async void because Timer.Elapsed takes a void-returning handler. The timer does
        /// not wait for the awaited work, which is why restarting it is left to the last step of
        /// this method.
        /// </summary>
        private async void CheckForPacketsTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Keeps the timer idle while this method awaits, so no second tick can be queued
            // during a slow poll.
            checkForPacketsTimer.Stop();
            // Polls only when the service has been activated and a device is selected. Otherwise
            // control drops through to the restart, and the check repeats on the next tick.
            if (IsActive && selectedDeviceAddress > 0)
            {
                var checkPacketsReply = await CheckPackets();
                // A null reply skips both the disconnect check and packet processing. The stored
                // connection state and timestamp marker are left unchanged.
                if (checkPacketsReply != null)
                {
                    // Fires only on a change from true to false: the previous reply said connected
                    // and this one does not. For example, replies reporting true, false, false
                    // raise one notification on the second poll and none on the third, because the
                    // stored state is already false by then.
                    if (checkPacketsReply.connected == false && lastCheckForPacketsConnected != checkPacketsReply.connected && selectedDeviceAddress > 0)
                    {
                        // The device has unexpected disconnected
                        DeviceNotification?.Invoke(new NotificationArgs
                        {
                            NotificationType = NotificationType.DEVICE_DISCONNECTED,
                            DeviceAddress = selectedDeviceAddress,
                        });
                    }
                    // Stored after the check so that the next poll compares against this reply.
                    lastCheckForPacketsConnected = checkPacketsReply.connected;

                    // Packets are handled in the order the reply lists them, and each is awaited
                    // before the next, so acknowledgements go out in that same order.
                    if (checkPacketsReply.packets != null && checkPacketsReply.packets.Count > 0)
                    {
                        foreach (var packet in checkPacketsReply.packets)
                        {
                            // Each packet carries its own deviceAddress. OnProcessPacket sends its
                            // acknowledgements to that address, not to the selected one.
                            await OnProcessPacket(packet.deviceAddress, packet.packet);
                            // Keeps the maximum rather than the last value, so a list that is out
                            // of time order cannot move the marker backwards. For example, with a
                            // marker of 1000 and packets added at 1005 and then 1003, the marker
                            // ends at 1005, and 1005 is sent on the next request.
                            if (packet.added > checkForPacketsLastRequested)
                            {
                                checkForPacketsLastRequested = packet.added;
                            }
                        }
                    }
                }
            }
            checkForPacketsTimer.Start();
        }

        /// <summary>
        /// Posts the selected address and the timestamp marker, as they stand at call time, to the
        /// companion and returns the deserialized reply. It never updates the marker itself; only
        /// the poll handler advances it after processing the packets.
        /// </summary>
        public async Task<CheckPacketsReply> CheckPackets()
        {
            // Relative path, resolved against the base URI set in the constructor.
            var url = "serenity/checkpackets";
            var req = new CheckPacketsRequest
            {
                deviceAddress = selectedDeviceAddress,
                lastRequested = checkForPacketsLastRequested,
            };
            return await httpUtils.HttpPost<CheckPacketsRequest, CheckPacketsReply>(req, url);
        }

        /// <summary>
        /// Looks up a device through the companion and blocks until the reply arrives. Returns null
        /// when the reply is null, otherwise the device carried by the reply.
        /// </summary>
        public IDevice GetDeviceFromAddress(ulong deviceAddress)
        {
            IDevice result = null;
            var checkPacketsReply = Task.Run(async () => { return await serenityCompanion.GetDeviceFromAddress(deviceAddress); }).Result;
            if (checkPacketsReply != null)
            {
                result = checkPacketsReply.device;
            }

            Logger.Info($"GetDeviceFromAddress {checkPacketsReply?.Success}");
            return result;
        }

        /// <summary>
        /// Same blocking lookup as GetDeviceFromAddress, but it returns the DeviceInfo model from
        /// the companion's reply, or null when the reply is null.
        /// </summary>
        public DeviceInfo GetDeviceInfoFromAddress(ulong deviceAddress)
        {
            DeviceInfo result = null;
            var checkPacketsReply = Task.Run(async () => { return await serenityCompanion.GetDeviceInfoFromAddress(deviceAddress); }).Result;
            if (checkPacketsReply != null)
            {
                result = checkPacketsReply.device;
            }

            Logger.Info($"GetDeviceInfoFromAddress {checkPacketsReply?.Success}");
            return result;
        }

        /// <summary>
        /// Constant answer; no companion call is made.
        /// </summary>
        public DorlaDex.Common.TransferService.Core.Enum.CommsType GetCommsType()
        {
            return Core.Enum.CommsType.SERENITY_COMPANION;
        }

        /// <summary>
        /// Starts with an empty list, so a null reply returns an empty list. Otherwise it returns
        /// the list object carried by the companion's reply.
        /// </summary>
        public List<ushort> GetCommandHistory(ulong deviceAddress)
        {
            var checkPacketsReply = Task.Run(async () => { return await serenityCompanion.GetCommandHistory(deviceAddress); }).Result;
            Logger.Info($"GetCommandHistory {checkPacketsReply?.Success}");

            var result = new List<ushort>();
            if (checkPacketsReply != null)
            {
                result = checkPacketsReply.CommandHistory;
            }
            return result;
        }

        /// <summary>
        /// Reports the companion's OverrideTXMTULength as the transmit frame size, or 0 when the
        /// reply is null. A caller that sizes frames from this value gets 0 in that case.
        /// </summary>
        public int GetTXMaxFrameSize()
        {
            var checkPacketsReply = Task.Run(async () => { return await serenityCompanion.GetTXMaxFrameSize(); }).Result;
            Logger.Info($"GetTXMaxFrameSize {checkPacketsReply?.Success}");

            int result = 0;
            if (checkPacketsReply != null)
            {
                result = checkPacketsReply.OverrideTXMTULength;
            }
            return result;
        }

        /// <summary>
        /// Receive-side counterpart of GetTXMaxFrameSize. It reads OverrideRXMTULength and uses the
        /// same default of 0.
        /// </summary>
        public int GetRXMaxFrameSize()
        {
            var checkPacketsReply = Task.Run(async () => { return await serenityCompanion.GetRXMaxFrameSize(); }).Result;
            Logger.Info($"GetRXMaxFrameSize {checkPacketsReply?.Success}");

            int result = 0;
            if (checkPacketsReply != null)
            {
                result = checkPacketsReply.OverrideRXMTULength;
            }
            return result;
        }

        /// <summary>
        /// Always false for this transport; the companion is not asked.
        /// </summary>
        public bool IsMaintainConnection(ulong deviceAddress)
        {
            return false;
        }

        /// <summary>
        /// Hands the whole file buffer to the companion in a single call and waits for it. The
        /// reply's outcome is only logged, so the caller gets no return value or exception from an
        /// unsuccessful reply.
        /// </summary>
        public void SendCommandFirmwareDownload(ulong deviceAddress, byte[] fileBuffer)
        {
            var checkPacketsReply = Task.Run(async () => { return await serenityCompanion.SendCommandFirmwareDownload(deviceAddress, fileBuffer); }).Result;
            Logger.Info($"SendCommandFirmwareDownload {checkPacketsReply?.Success}");
        }

        /// <summary>
        /// Reads fileSize from the companion's reply for this device, defaulting to 0.0 when the
        /// reply is null.
        /// </summary>
        public double GetFirmwareDownloadFileSize(ulong deviceAddress)
        {
            var checkPacketsReply = Task.Run(async () => { return await serenityCompanion.GetFirmwareDownloadFileSize(deviceAddress); }).Result;
            Logger.Info($"GetFirmwareDownloadFileSize {checkPacketsReply?.Success}");

            var result = 0.0;
            if (checkPacketsReply != null)
            {
                result = checkPacketsReply.fileSize;
            }
            return result;
        }

        /// <summary>
        /// Forwards a request that has no arguments and waits for it; the outcome is only logged.
        /// </summary>
        public void RequestMissingFrameTest()
        {
            var checkPacketsReply = Task.Run(async () => { return await serenityCompanion.RequestMissingFrameTest(); }).Result;
            Logger.Info($"RequestMissingFrameTest {checkPacketsReply?.Success}");
        }

        /// <summary>
        /// Sends a Packet that is already framed. Every acknowledgement built in OnProcessPacket
        /// goes out through this overload.
        /// </summary>
        public async Task SendCommand(ulong deviceAddress, Packet packet)
        {
            var result = await serenityCompanion.SendCommand(deviceAddress, packet);
            Logger.Info($"SendCommand {result?.Success}");
        }

        /// <summary>
        /// Raw-buffer form without an endpoint argument. It always targets the SECONDARY GATT
        /// service endpoint by delegating to the three-argument overload.
        /// </summary>
        public async Task SendCommand(ulong deviceAddress, byte[] buffer)
        {
            await SendCommand(deviceAddress, GattServiceEndpointType.SECONDARY, buffer);
        }

        /// <summary>
        /// Logs the byte count at Debug before forwarding. Because buffer.Length is read first, a
        /// null buffer throws before the companion is called.
        /// </summary>
        public async Task SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] buffer)
        {
            Logger.Debug($"Sending {buffer.Length} bytes");

            var result = await serenityCompanion.SendCommand(deviceAddress, gattServiceEndpointType, buffer);
            Logger.Info($"SendCommand {result?.Success}");
        }

        /// <summary>
        /// Forwards a status buffer to the companion. The Debug line is written whatever the reply
        /// says; only the Info line reflects Success.
        /// </summary>
        public async Task SendStatus(ulong deviceAddress, byte[] buffer)
        {
            var result = await serenityCompanion.SendStatus(deviceAddress, buffer);
            Logger.Debug($"Status Sent");
            Logger.Info($"SendStatus {result?.Success}");
        }

        /// <summary>
        /// Starts from an empty list, so a null reply yields an empty result rather than null.
        /// showPairedDevices is passed straight through to the companion.
        /// </summary>
        public async Task<List<DeviceInfo>> GetAvailableDevices(bool showPairedDevices)
        {
            var availableDevices = new List<DeviceInfo>();
            var result = await serenityCompanion.GetAvailableDevices(showPairedDevices);
            if (result != null)
            {
                availableDevices = result.AvailableDevices;
            }
            Logger.Info($"GetAvailableDevices {result?.Success}");

            return availableDevices;
        }

        /// <summary>
        /// Forwards the paired-device visibility flag; only the reply's Success is logged.
        /// </summary>
        public async Task ShowPairedDevices(bool showPairedDevices)
        {
            var result = await serenityCompanion.ShowPairedDevices(showPairedDevices);
            Logger.Info($"ShowPairedDevices {result?.Success}");
        }

        /// <summary>
        /// Uses the same empty-list default as GetAvailableDevices, filled from the reply's
        /// PairedDevices when a reply arrives.
        /// </summary>
        public async Task<List<DeviceInfo>> GetPairedDevices()
        {
            var pairedDevices = new List<DeviceInfo>();
            var result = await serenityCompanion.GetPairedDevices();
            if (result != null)
            {
                pairedDevices = result.PairedDevices;
            }
            Logger.Info($"GetPairedDevices {result?.Success}");

            return pairedDevices;
        }

        /// <summary>
        /// Returns false when the reply is null, so a missing companion reply reads as unsupported.
        /// </summary>
        public async Task<bool> IsBluetoothLowEnergySupported()
        {
            var result = await serenityCompanion.IsBluetoothLowEnergySupported();
            Logger.Info($"IsBluetoothLowEnergySupported {result?.Success}");

            bool isSupported = false;
            if (result != null)
            {
                isSupported = result.IsSupported;
            }
            return isSupported;
        }

        /// <summary>
        /// Returns null when the reply is null; otherwise it returns whatever address string the
        /// companion sent.
        /// </summary>
        public async Task<string> GetBluetoothAdapterAddress()
        {
            var result = await serenityCompanion.GetBluetoothAdapterAddress();
            Logger.Info($"GetBluetoothAdapterAddress {result?.Success}");

            return result?.AdapterAddress;
        }

        /// <summary>
        /// Blocks until the companion answers; only the reply's Success is logged.
        /// </summary>
        public void ResetAdapterStatus()
        {
            var result = Task.Run(async () => { return await serenityCompanion.ResetAdapterStatus(); }).Result;
            Logger.Info($"ResetAdapterStatus {result?.Success}");
        }

        /// <summary>
        /// Maps the companion's bluetoothState to a bool, treating a null reply as off.
        /// </summary>
        public async Task<bool> GetAdapterStatus()
        {
            var result = await serenityCompanion.GetBluetoothStateAsync();
            Logger.Info($"GetAdapterStatus {result?.Success}");

            var btState = false;
            if (result != null)
            {
                btState = result.bluetoothState;
            }
            return btState;
        }

        /// <summary>
        /// Both adapter switches go through ChangeBluetoothStateAsync: true here turns the adapter
        /// on, and false in DisableAdapter turns it off.
        /// </summary>
        public async Task EnableAdapter()
        {
            var result = await serenityCompanion.ChangeBluetoothStateAsync(true);
            Logger.Info($"EnableAdapter {result?.Success}");
        }

        public async Task DisableAdapter()
        {
            var result = await serenityCompanion.ChangeBluetoothStateAsync(false);
            Logger.Info($"DisableAdapter {result?.Success}");
        }

        /// <summary>
        /// Forwards the flag to the companion and waits for it; the outcome is only logged.
        /// </summary>
        public void EnableMessaging(bool enable)
        {
            var result = Task.Run(async () => { return await serenityCompanion.EnableMessaging(enable); }).Result;
            Logger.Info($"EnableMessaging {result?.Success}");
        }

        /// <summary>
        /// Through the null-conditional access and the false fallback, a null reply reads as not
        /// scanning.
        /// </summary>
        public bool IsScanning()
        {
            var result = Task.Run(async () => { return await serenityCompanion.IsScanning(); }).Result;
            Logger.Info($"IsScanning {result?.Success}");

            return result?.isScanning ?? false;
        }

        /// <summary>
        /// The first argument to the companion is always true; clear is passed through as the
        /// second.
        /// </summary>
        public async Task StartScanning(bool clear = false)
        {
            var result = await serenityCompanion.StartScanning(true, clear);
            Logger.Info($"StartScanning {result?.Success}");
        }

        /// <summary>
        /// Awaits the companion's stop request; only its Success is logged.
        /// </summary>
        public async Task StopScanning()
        {
            var result = await serenityCompanion.StopScanning();
            Logger.Info($"StopScanning {result?.Success}");
        }

        // Expos DeviceWatcher
        public bool IsWatching()
        {
            // This transport has no device watcher. IsWatching is always false, the start and stop
            // methods below finish without contacting the companion, and GetDeviceWatcherDevices
            // returns null rather than an empty list.
            return false;
        }

        /// <summary>
        /// Completes at once without any companion call.
        /// </summary>
        public async Task StartWatcher(bool clear = false)
        {
        }

        public async Task StopWatcher()
        {
        }

        /// <summary>
        /// Callers receive null here, not an empty list, so they must check for null before
        /// iterating.
        /// </summary>
        public List<DeviceInfo> GetDeviceWatcherDevices()
        {
            return null;
        }

        /// <summary>
        /// The only connect overload that reaches the companion. It passes failOnSkipScan followed
        /// by a constant false. When the companion reports a connection, deviceAddress becomes the
        /// selected device, which is what allows the poll handler to start fetching packets for it.
        /// A null reply or a failed connection leaves any earlier selection unchanged.
        /// </summary>
        public async Task<bool> ConnectToDevice(ulong deviceAddress, int maxWaitTimeSeconds, bool reconnect, CancellationToken cancellationToken, bool failOnSkipScan = false)
        {
            var result = await serenityCompanion.ConnectToDevice(deviceAddress, maxWaitTimeSeconds, reconnect, failOnSkipScan, false);
            Logger.Info($"ConnectToDevice {result?.Success}");

            bool connected = false;
            if (result != null)
            {
                connected = result.Connected;
                if (result.Connected)
                {
                    selectedDeviceAddress = deviceAddress;
                }
            }
            return connected;
        }

        /// <summary>
        /// This transport does not open UDP or IP-address connections. This overload and the one
        /// below always return false, and both are virtual so that a subclass can provide them.
        /// </summary>
        public virtual async Task<bool> ConnectToDevice(ulong deviceAddress, UDPConnectionSettings udpConnectionSettings, int maxWaitTimeSeconds, bool reconnect, CancellationToken cancellationToken, bool failOnSkipScan = false)
        {
            return false;
        }

        public virtual async Task<bool> ConnectToDevice(ulong deviceAddress, string ipAddress, int maxWaitTimeSeconds, bool reconnect, CancellationToken cancellationToken, bool failOnSkipScan = false)
        {
            return false;
        }

        /// <summary>
        /// Blocking query of the companion's isConnected flag; returns false when the reply is
        /// null.
        /// </summary>
        public bool IsConnected(ulong deviceAddress)
        {
            var result = Task.Run(async () => { return await serenityCompanion.IsConnected(deviceAddress); }).Result;
            Logger.Info($"IsConnected {result?.Success}");

            bool isConnected = false;
            if (result != null)
            {
                isConnected = result.isConnected;
            }
            return isConnected;
        }

        /// <summary>
        /// Blocking query for a connection still in progress; returns false when the reply is null.
        /// </summary>
        public bool IsDeviceConnecting(ulong deviceAddress)
        {
            var result = Task.Run(async () => { return await serenityCompanion.IsDeviceConnecting(deviceAddress); }).Result;
            Logger.Info($"IsDeviceConnecting {result?.Success}");

            bool isDeviceConnecting = false;
            if (result != null)
            {
                isDeviceConnecting = result.isDeviceConnecting;
            }
            return isDeviceConnecting;
        }

        /// <summary>
        /// Async query that reads isDeviceConnected, also false when the reply is null. It is a
        /// separate companion call from the one IsConnected makes.
        /// </summary>
        public async Task<bool> IsDeviceConnected(ulong deviceAddress)
        {
            var result = await serenityCompanion.IsDeviceConnected(deviceAddress);
            Logger.Info($"IsDeviceConnected {result?.Success}");

            bool isDeviceConnected = false;
            if (result != null)
            {
                isDeviceConnected = result.isDeviceConnected;
            }
            return isDeviceConnected;
        }

        /// <summary>
        /// Resets the selection to 0 after the companion call returns, whatever the outcome, so the
        /// poll handler stops requesting packets from its next tick on. With the address at 0, the
        /// poll handler also raises no DEVICE_DISCONNECTED for this device afterwards.
        /// </summary>
        public void DisconnectDevice(ulong deviceAddress)
        {
            var result = Task.Run(async () => { return await serenityCompanion.DisconnectDevice(deviceAddress); }).Result;
            Logger.Info($"DisconnectDevice {result?.Success}");
            selectedDeviceAddress = 0;
        }

        /// <summary>
        /// Returns the device from the reply, or null when the reply is null.
        /// </summary>
        public async Task<DeviceInfo> GetConnectedDeviceInfo(ulong bluetoothAddress)
        {
            var result = await serenityCompanion.GetConnectedDeviceInfo(bluetoothAddress);
            Logger.Info($"GetConnectedDeviceInfo {result?.Success}");
            return result?.device;
        }

        /// <summary>
        /// Uses the reply's Success flag itself as the result, and false when the reply is null.
        /// </summary>
        public async Task<bool> UnpairDevice(ulong deviceAddress)
        {
            var result = await serenityCompanion.UnpairDevice(deviceAddress);
            Logger.Info($"UnpairDevice {result?.Success}");

            bool unparied = false;
            if (result != null)
            {
                unparied = result.Success;
            }
            return unparied;
        }

        /// <summary>
        /// Declared async, but it waits on the companion call through Task.Run and Result before
        /// returning. It returns the reply's availableDevices, or null when the reply is null.
        /// </summary>
        public async Task<List<DeviceInfo>> GetDevicesForServiceUUID()
        {
            var result = Task.Run(async () => { return await serenityCompanion.GetDevicesForServiceUUID(); }).Result;
            Logger.Info($"GetDevicesForServiceUUID {result?.Success}");

            return result?.availableDevices;
        }

        /// <summary>
        /// Asks the companion to frame a buffer into a Packet for the given endpoint, blocking
        /// until it answers, and returns null when the reply is null. OnProcessPacket builds every
        /// acknowledgement through this method, so each acknowledgement costs one companion round
        /// trip here and another in SendCommand.
        /// </summary>
        public Packet GetPacket(DeviceEndpointType endpointType, byte[] buffer, bool validCRC = true)
        {
            var result = Task.Run(async () => { return await serenityCompanion.GetPacket(endpointType, buffer, validCRC); }).Result;
            Logger.Info($"GetPacket {result?.Success}");
            return result?.packet;
        }

        /// <summary>
        /// Makes the same companion request as the overload above, using endpointType, buffer and
        /// validCRC.
        /// </summary>
        public Packet GetPacket(DeviceEndpointType endpointType, short packetId, byte[] buffer, bool validCRC = true)
        {
            var result = Task.Run(async () => { return await serenityCompanion.GetPacket(endpointType, buffer, validCRC); }).Result;
            Logger.Info($"GetPacket {result?.Success}");
            return result?.packet;
        }

        /// <summary>
        /// Decodes one received packet, reacts to the message types it recognises, and then raises
        /// PacketNotification. The poll handler awaits it once per packet. It is virtual, so a
        /// subclass can replace this handling.
        /// </summary>
        protected virtual async Task OnProcessPacket(ulong deviceAddress, Packet packet)
        {
            try
            {
                // Rebuilds the message bytes: frames are sorted by FrameId, their data is
                // concatenated, and the result is cut to the header's PacketLength, dropping any
                // bytes past that length. For example, frames 2 and 1 holding four bytes each with
                // a PacketLength of 6 yield frame 1's four bytes followed by the first two bytes
                // of frame 2.
                var frameData = packet.ListFrames.OrderBy(x => x.FrameId).SelectMany(x => x.FrameData).Take((int)packet.ControlFrameHeader.PacketLength).ToList();
                // Unpacked once as the base type only to read MessageType. Each case below unpacks
                // the same bytes again as its own specific type.
                MessageBase messageBase = MessageBaseHelper.UnpackMessage<MessageBase>(frameData.ToArray());
                // A packet whose header has no endpoint type skips all dispatch but still reaches
                // the notification below.
                if (packet?.ControlFrameHeader?.EndpointType != null)
                {
                    // Endpoint types other than the four listed cases get no handling, and within
                    // an endpoint, message types without a case are ignored the same way. Each
                    // endpoint has its own try, so a failure while decoding or acknowledging is
                    // logged and the notification is still raised.
                    switch ((DeviceEndpointType)packet?.ControlFrameHeader?.EndpointType)
                    {
                        // STATUS handles only two discovery acknowledgements, and nothing is sent
                        // back on this endpoint.
                        case DeviceEndpointType.STATUS:
                            try
                            {
                                switch (messageBase.MessageType)
                                {
                                    // Both STATUS cases read the endpoint list from the raw bytes
                                    // and log it. If the unpack returns null, both log an empty
                                    // list instead of failing.
                                    case 1010:
                                        // Receive ACK 
                                        {
                                            var getDiscoveryEndpointAck = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointAck>(frameData.ToArray());
                                            var endpointsList = new List<int>();
                                            if (getDiscoveryEndpointAck != null)
                                            {
                                                // GetListEndpoints receives the full message bytes,
                                                // not only the values already unpacked into the
                                                // object.
                                                endpointsList = getDiscoveryEndpointAck.GetListEndpoints(frameData.ToArray());
                                            }
                                            Logger.Info($"RECV Get Discovery Endpoint ACK MSGID: {getDiscoveryEndpointAck?.MessageType} with available endpoints {string.Join(", ", endpointsList)}");
                                        }
                                        break;
                                    
                                    case 1011:
                                        // Receive ACK 
                                        {
                                            var getDiscoveryEndpointVersionAck = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointVersionAck>(frameData.ToArray());
                                            var endpointsList = new List<int>();
                                            if (getDiscoveryEndpointVersionAck != null)
                                            {
                                                endpointsList = getDiscoveryEndpointVersionAck.GetListEndpoints(frameData.ToArray());
                                            }
                                            Logger.Info($"RECV Get Discovery Endpoint with Version ACK MSGID: {getDiscoveryEndpointVersionAck?.MessageType} Version: {getDiscoveryEndpointVersionAck?.Version} with available endpoints {string.Join(", ", endpointsList)}");
                                        }
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Only the exception message is logged, and control then moves on
                                // to the notification.
                                Logger.Error(ex.Message ?? "");
                            }
                            break;
                        case DeviceEndpointType.BRIRETO:
                            try
                            {
                                // BRIRETO carries the demo flows. Message ids in the 30xx range are
                                // acks to requests this side sent and are only logged. Ids in the
                                // 31xx range are device-initiated messages that get an
                                // acknowledgement back.
                                switch (messageBase.MessageType)
                                {
                                    case 3010:
                                        // Receive ACK 
                                        {
                                            var getTransactionStateAck = MessageBaseHelper.UnpackMessage<GetTransactionStateAck>(frameData.ToArray());
                                            // The demo transaction-state acknowledgement is only
                                            // logged; no answer is sent.
                                            Logger.Info($"RECV Get Demo Transaction State ACK MSGID: {getTransactionStateAck.MessageType} MSEQ: {getTransactionStateAck.MSeq} TSEQ: {getTransactionStateAck.TSeq} Status: {getTransactionStateAck.Status}");
                                        }
                                        break;
                                    case 3011:
                                        // Receive ACK 
                                        {
                                            var getDemoPinAck = MessageBaseHelper.UnpackMessage<GetDemoPinAck>(frameData.ToArray());
                                            Logger.Info($"RECV Get Demo Pin ACK MSGID: {getDemoPinAck.MessageType} MSEQ: {getDemoPinAck.MSeq} TSEQ: {getDemoPinAck.TSeq} Status: {getDemoPinAck.Status}");
                                        }
                                        break;
                                    // Device-initiated demo PIN message: it is logged and then
                                    // answered with CARD_ACK_SUCCESS, echoing its MSeq and TSeq.
                                    // The answer is awaited, so it is sent before this packet's
                                    // notification is raised.
                                    case 3101:
                                        // Receive Message 
                                        {
                                            var getDemoPinResponse = MessageBaseHelper.UnpackMessage<GetDemoPinResponse>(frameData.ToArray());
                                            Logger.Info($"RECV Get Demo Pin MSGID: {getDemoPinResponse.MessageType} MSEQ: {getDemoPinResponse.MSeq} TSEQ: {getDemoPinResponse.TSeq} Status: {getDemoPinResponse.Status}");

                                            // Send Message
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                // The acknowledgement is framed for the BRIRETO
                                                // endpoint, the same endpoint the message arrived
                                                // on.
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.BRIRETO, DemoMessage.CreateGetPinResponseAck(getDemoPinResponse.MSeq, getDemoPinResponse.TSeq, (int)ack), true);
                                                // Awaited here, so the poll loop does not move on to
                                                // the next packet until this acknowledgement has
                                                // been handed to the companion.
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    case 3012:
                                        // Receive ACK 
                                        {
                                            // Tap-and-pin acknowledgement, only logged.
                                            var tapAndPinDemoAck = MessageBaseHelper.UnpackMessage<TapAndPinDemoAck>(frameData.ToArray());
                                            Logger.Info($"RECV Financial Transaction Demo ACK MSGID: {tapAndPinDemoAck.MessageType} MSEQ: {tapAndPinDemoAck.MSeq} TSEQ: {tapAndPinDemoAck.TSeq} Status: {tapAndPinDemoAck.Status}");
                                        }
                                        break;
                                    // Follows the same pattern as the PIN message but uses the
                                    // tap-and-pin acknowledgement builder on the BRIRETO endpoint.
                                    case 3102:
                                        // Receive Message 
                                        {
                                            var tapAndPinDemoResponse = MessageBaseHelper.UnpackMessage<TapAndPinDemoResponse>(frameData.ToArray());
                                            Logger.Info($"RECV Financial Transaction Demo MSGID: {tapAndPinDemoResponse.MessageType} MSEQ: {tapAndPinDemoResponse.MSeq} TSEQ: {tapAndPinDemoResponse.TSeq} Status: {tapAndPinDemoResponse.Status}");

                                            // Send Message
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.BRIRETO, DemoMessage.CreateTapAndPinResponseAck(tapAndPinDemoResponse.MSeq, tapAndPinDemoResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    // 3910 is outside both the 30xx and 31xx ranges but is handled
                                    // as an acknowledgement, so it is only logged.
                                    case 3910:
                                        // Receive ACK 
                                        {
                                            var cancelTransactionAck = MessageBaseHelper.UnpackMessage<CancelTransactionAck>(frameData.ToArray());
                                            Logger.Info($"RECV Cancel Demo Transaction State ACK MSGID: {cancelTransactionAck.MessageType} MSEQ: {cancelTransactionAck.MSeq} TSEQ: {cancelTransactionAck.TSeq} Status: {cancelTransactionAck.Status}");
                                        }
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex.Message ?? "");
                            }
                            break;
                        // On SERENITY, every case that only logs is an acknowledgement. Every 51xx
                        // and 41xx case is a device message that is logged and then answered
                        // through a SerenityMessage builder, framed for the SERENITY endpoint.
                        // Each answer carries CARD_ACK_SUCCESS and echoes the received MSeq and
                        // TSeq, whatever Status the message reported.
                        case DeviceEndpointType.SERENITY:
                            try
                            {
                                switch (messageBase.MessageType)
                                {
                                    // 5010 to 5014 are credential-manager acknowledgements and are
                                    // only logged. 5100 to 5104 are the device messages with the
                                    // same operation names, and each is answered.
                                    case 5010:
                                        {
                                            var cmListCredentialsAck = MessageBaseHelper.UnpackMessage<CMListCredentialsAck>(frameData.ToArray());
                                            Logger.Info($"RECV CM List Credentials ACK MSGID: {cmListCredentialsAck.MessageType} MSEQ: {cmListCredentialsAck.MSeq} TSEQ: {cmListCredentialsAck.TSeq} Status: {cmListCredentialsAck.Status}");
                                        }
                                        break;
                                    case 5100:
                                        // Receive Message 
                                        {
                                            var cmListCredentialsResponse = MessageBaseHelper.UnpackMessage<CMListCredentialsResponse>(frameData.ToArray());
                                            Logger.Info($"RECV CM List Credentials MSGID: {cmListCredentialsResponse.MessageType} MSEQ: {cmListCredentialsResponse.MSeq} TSEQ: {cmListCredentialsResponse.TSeq} Status: {cmListCredentialsResponse.Status}");

                                            // send ACK
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                // The acknowledgement bytes come from the
                                                // SerenityMessage builder and are framed by the
                                                // companion through GetPacket before sending.
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateCMListCredentialsResponseAck(cmListCredentialsResponse.MSeq, cmListCredentialsResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    case 5011:
                                        {
                                            var cmGetCredentialAck = MessageBaseHelper.UnpackMessage<CMGetCredentialAck>(frameData.ToArray());
                                            Logger.Info($"RECV CM Get Credential ACK MSGID: {cmGetCredentialAck.MessageType} MSEQ: {cmGetCredentialAck.MSeq} TSEQ: {cmGetCredentialAck.TSeq} Status: {cmGetCredentialAck.Status}");
                                        }
                                        break;
                                    case 5101:
                                        // Receive Message 
                                        {
                                            var cmGetCredentialResponse = MessageBaseHelper.UnpackMessage<CMGetCredentialResponse>(frameData.ToArray());
                                            Logger.Info($"RECV CM Get Credential MSGID: {cmGetCredentialResponse.MessageType} MSEQ: {cmGetCredentialResponse.MSeq} TSEQ: {cmGetCredentialResponse.TSeq} Status: {cmGetCredentialResponse.Status}");

                                            // send ACK
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateCMGetCredentialResponseAck(cmGetCredentialResponse.MSeq, cmGetCredentialResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    case 5012:
                                        {
                                            var cmNewCredentialAck = MessageBaseHelper.UnpackMessage<CMNewCredentialAck>(frameData.ToArray());
                                            Logger.Info($"RECV CM New Credential ACK MSGID: {cmNewCredentialAck.MessageType} MSEQ: {cmNewCredentialAck.MSeq} TSEQ: {cmNewCredentialAck.TSeq} Status: {cmNewCredentialAck.Status}");
                                        }
                                        break;
                                    case 5102:
                                        // Receive Message 
                                        {
                                            var cmNewCredentialResponse = MessageBaseHelper.UnpackMessage<CMNewCredentialResponse>(frameData.ToArray());
                                            Logger.Info($"RECV CM New Credential MSGID: {cmNewCredentialResponse.MessageType} MSEQ: {cmNewCredentialResponse.MSeq} TSEQ: {cmNewCredentialResponse.TSeq} Status: {cmNewCredentialResponse.Status}");

                                            // Send ACK 
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateCMNewCredentialResponseAck(cmNewCredentialResponse.MSeq, cmNewCredentialResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    case 5013:
                                        // Receive ACK 
                                        {
                                            var cmSetCredentialAck = MessageBaseHelper.UnpackMessage<CMSetCredentialAck>(frameData.ToArray());
                                            Logger.Info($"RECV CM Set Credential ACK MSGID: {cmSetCredentialAck.MessageType} MSEQ: {cmSetCredentialAck.MSeq} TSEQ: {cmSetCredentialAck.TSeq} Status: {cmSetCredentialAck.Status}");
                                        }
                                        break;
                                    case 5103:
                                        // Receive Message 
                                        {
                                            var cmSetCredentialResponse = MessageBaseHelper.UnpackMessage<CMSetCredentialResponse>(frameData.ToArray());
                                            Logger.Info($"RECV CM Set Credential MSGID: {cmSetCredentialResponse.MessageType} MSEQ: {cmSetCredentialResponse.MSeq} TSEQ: {cmSetCredentialResponse.TSeq} Status: {cmSetCredentialResponse.Status}");

                                            // Send ACK 
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateCMSetCredentialResponseAck(cmSetCredentialResponse.MSeq, cmSetCredentialResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    case 5014:
                                        {
                                            var cmDelCredentialAck = MessageBaseHelper.UnpackMessage<CMDelCredentialAck>(frameData.ToArray());
                                            Logger.Info($"RECV CM Del Credential ACK MSGID: {cmDelCredentialAck.MessageType} MSEQ: {cmDelCredentialAck.MSeq} TSEQ: {cmDelCredentialAck.TSeq} Status: {cmDelCredentialAck.Status}");
                                        }
                                        break;
                                    case 5104:
                                        // Receive Message 
                                        {
                                            var cmDelCredentialResponse = MessageBaseHelper.UnpackMessage<CMDelCredentialResponse>(frameData.ToArray());
                                            Logger.Info($"RECV CM Del Credential MSGID: {cmDelCredentialResponse.MessageType} MSEQ: {cmDelCredentialResponse.MSeq} TSEQ: {cmDelCredentialResponse.TSeq} Status: {cmDelCredentialResponse.Status}");

                                            // Send ACK 
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateCMDelCredentialResponseAck(cmDelCredentialResponse.MSeq, cmDelCredentialResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    // Device activation: 4011 is only logged. 4101 is answered
                                    // through CreateBRIRETODeviceActivationResponseAck, yet the
                                    // packet is still framed for the SERENITY endpoint on which
                                    // the message arrived.
                                    case 4011:
                                        // Receive ACK 
                                        {
                                            var deviceActivationAck = MessageBaseHelper.UnpackMessage<DeviceActivationAck>(frameData.ToArray());
                                            Logger.Info($"RECV Device Activation ACK MSGID: {deviceActivationAck.MessageType} MSEQ: {deviceActivationAck.MSeq} TSEQ: {deviceActivationAck.TSeq} Status: {deviceActivationAck.Status}");
                                        }
                                        break;
                                    case 4101:
                                        // Receive Message 
                                        {
                                            var deviceActivationResponse = MessageBaseHelper.UnpackMessage<DeviceActivationResponse>(frameData.ToArray());
                                            Logger.Info($"RECV Device Activation MSGID: {deviceActivationResponse.MessageType} MSEQ: {deviceActivationResponse.MSeq} TSEQ: {deviceActivationResponse.TSeq} Status: {deviceActivationResponse.Status}");

                                            // Send ACK 
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateBRIRETODeviceActivationResponseAck(deviceActivationResponse.MSeq, deviceActivationResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    case 4012:
                                        // Receive ACK 
                                        {
                                            var getWindowsCredentialsAck = MessageBaseHelper.UnpackMessage<GetWindowsCredentialsAck>(frameData.ToArray());
                                            Logger.Info($"RECV Get Windows Credentials ACK MSGID: {getWindowsCredentialsAck.MessageType} MSEQ: {getWindowsCredentialsAck.MSeq} TSEQ: {getWindowsCredentialsAck.TSeq} Status: {getWindowsCredentialsAck.Status}");
                                        }
                                        break;
                                    case 4102:
                                        // Receive Message 
                                        {
                                            var getWindowsCredentialsResponse = MessageBaseHelper.UnpackMessage<GetWindowsCredentialsResponse>(frameData.ToArray());
                                            Logger.Info($"RECV Get Windows Credentials MSGID: {getWindowsCredentialsResponse.MessageType} MSEQ: {getWindowsCredentialsResponse.MSeq} TSEQ: {getWindowsCredentialsResponse.TSeq} Status: {getWindowsCredentialsResponse.Status}");

                                            // Send ACK 
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateGetWindowsCredentialsResponseAck(getWindowsCredentialsResponse.MSeq, getWindowsCredentialsResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    // 4014 and 4104 are decoded with the same Windows credentials
                                    // types as 4012 and 4102. They differ only in log text and,
                                    // for 4104, in using the offline acknowledgement builder.
                                    case 4014:
                                        // Receive ACK 
                                        {
                                            var getWindowsCredentialsAck = MessageBaseHelper.UnpackMessage<GetWindowsCredentialsAck>(frameData.ToArray());
                                            Logger.Info($"RECV Get Offline Windows Credentials ACK MSGID: {getWindowsCredentialsAck.MessageType} MSEQ: {getWindowsCredentialsAck.MSeq} TSEQ: {getWindowsCredentialsAck.TSeq} Status: {getWindowsCredentialsAck.Status}");
                                        }
                                        break;
                                    case 4104:
                                        // Receive Message 
                                        {
                                            var getWindowsCredentialsResponse = MessageBaseHelper.UnpackMessage<GetWindowsCredentialsResponse>(frameData.ToArray());
                                            Logger.Info($"RECV Get Offline Windows Credentials MSGID: {getWindowsCredentialsResponse.MessageType} MSEQ: {getWindowsCredentialsResponse.MSeq} TSEQ: {getWindowsCredentialsResponse.TSeq} Status: {getWindowsCredentialsResponse.Status}");

                                            // Send ACK 
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateGetOfflineWindowsCredentialsResponseAck(getWindowsCredentialsResponse.MSeq, getWindowsCredentialsResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    case 4015:
                                        // Receive ACK 
                                        {
                                            var getOAuth2CredentialsAck = MessageBaseHelper.UnpackMessage<GetOAuth2CredentialsAck>(frameData.ToArray());
                                            Logger.Info($"RECV Get OAuth2 Credentials ACK MSGID: {getOAuth2CredentialsAck.MessageType} MSEQ: {getOAuth2CredentialsAck.MSeq} TSEQ: {getOAuth2CredentialsAck.TSeq} Status: {getOAuth2CredentialsAck.Status}");
                                        }
                                        break;
                                    case 4105:
                                        // Receive Message 
                                        {
                                            var getOAuth2CredentialsResponse = MessageBaseHelper.UnpackMessage<GetOAuth2CredentialsResponse>(frameData.ToArray());
                                            Logger.Info($"RECV Get OAuth2 Credentials MSGID: {getOAuth2CredentialsResponse.MessageType} MSEQ: {getOAuth2CredentialsResponse.MSeq} TSEQ: {getOAuth2CredentialsResponse.TSeq} Status: {getOAuth2CredentialsResponse.Status}");

                                            // Send ACK 
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateGetOAuth2CredentialsResponseAck(getOAuth2CredentialsResponse.MSeq, getOAuth2CredentialsResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    // The PIN change follows the same pattern: 4013 is only
                                    // logged, while 4103 is answered with
                                    // CreateChangePINResponseAck.
                                    case 4013:
                                        // Receive ACK 
                                        {
                                            var changePinAck = MessageBaseHelper.UnpackMessage<ChangePINAck>(frameData.ToArray());
                                            Logger.Info($"RECV Change PIN ACK MSGID: {changePinAck.MessageType} MSEQ: {changePinAck.MSeq} TSEQ: {changePinAck.TSeq} Status: {changePinAck.Status}");
                                        }
                                        break;
                                    case 4103:
                                        // Receive Message 
                                        {
                                            var changePinResponse = MessageBaseHelper.UnpackMessage<ChangePINResponse>(frameData.ToArray());
                                            Logger.Info($"RECV Change PIN MSGID: {changePinResponse.MessageType} MSEQ: {changePinResponse.MSeq} TSEQ: {changePinResponse.TSeq} Status: {changePinResponse.Status}");

                                            // Send ACK 
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateChangePINResponseAck(changePinResponse.MSeq, changePinResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    case 4910:
                                        // Receive ACK 
                                        {
                                            var cancelTransactionAck = MessageBaseHelper.UnpackMessage<CancelTransactionAck>(frameData.ToArray());
                                            Logger.Info($"RECV Cancel Transaction ACK MSGID: {cancelTransactionAck.MessageType} MSEQ: {cancelTransactionAck.MSeq} TSEQ: {cancelTransactionAck.TSeq} Status: {cancelTransactionAck.Status}");
                                        }
                                        break;
                                    // The discovery acknowledgements are also accepted on
                                    // SERENITY. Here they log only the id, and for 1011 the
                                    // version, without the endpoint list that the STATUS handling
                                    // reads.
                                    case 1010:
                                        // Receive ACK 
                                        {
                                            var getDiscoveryEndpointAck = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointAck>(frameData.ToArray());
                                            Logger.Info($"RECV Get Discovery Endpoint ACK MSGID: {getDiscoveryEndpointAck.MessageType}");
                                        }
                                        break;
                                    case 1011:
                                        // Receive ACK 
                                        {
                                            var getDiscoveryEndpointVersionAck = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointVersionAck>(frameData.ToArray());
                                            Logger.Info($"RECV Get Discovery Endpoint with Version ACK MSGID: {getDiscoveryEndpointVersionAck.MessageType} Version: {getDiscoveryEndpointVersionAck.Version}");
                                        }
                                        break;
                                    // The only case that logs Online and Progress in addition to
                                    // the shared fields.
                                    case 4010:
                                        // Receive ACK 
                                        {
                                            var getTransactionStateAck = MessageBaseHelper.UnpackMessage<GetTransactionStateAck>(frameData.ToArray());
                                            Logger.Info($"RECV Get Transaction State ACK MSGID: {getTransactionStateAck.MessageType} MSEQ: {getTransactionStateAck.MSeq} TSEQ: {getTransactionStateAck.TSeq} Status: {getTransactionStateAck.Status} Online: {getTransactionStateAck.Online} Progress: {getTransactionStateAck.Progress}");
                                        }
                                        break;
                                    // 4016, 4017, 4018, 4019 and 4020 are acknowledgements and are
                                    // only logged; 4108 and 4110 further down are the device
                                    // messages that get answered.
                                    case 4016:
                                        // Receive ACK 
                                        {
                                            var setTimeAck = MessageBaseHelper.UnpackMessage<SetTimeAck>(frameData.ToArray());
                                            Logger.Info($"RECV Set Time ACK MSGID: {setTimeAck.MessageType} MSEQ: {setTimeAck.MSeq} TSEQ: {setTimeAck.TSeq} Status: {setTimeAck.Status}");
                                        }
                                        break;
                                    case 4019:
                                        // Receive ACK 
                                        {
                                            var setIdleOffTimeAck = MessageBaseHelper.UnpackMessage<SetIdleOffTimeAck>(frameData.ToArray());
                                            Logger.Info($"RECV Set Idle Off Time ACK MSGID: {setIdleOffTimeAck.MessageType} MSEQ: {setIdleOffTimeAck.MSeq} TSEQ: {setIdleOffTimeAck.TSeq} Status: {setIdleOffTimeAck.Status}");
                                        }
                                        break;
                                    case 4017:
                                        // Receive ACK 
                                        {
                                            var getPublicKeyAck = MessageBaseHelper.UnpackMessage<GetPublicKeyAck>(frameData.ToArray());
                                            // The public key bytes are converted to text by
                                            // Core.Utils.ByteArrayToString for this log line.
                                            Logger.Info($"RECV Get Public Key ACK MSGID: {getPublicKeyAck.MessageType} MSEQ: {getPublicKeyAck.MSeq} TSEQ: {getPublicKeyAck.TSeq} Public Key: {Core.Utils.ByteArrayToString(getPublicKeyAck.PublicKey)} Status: {getPublicKeyAck.Status}");
                                        }
                                        break;
                                    case 4018:
                                        // Receive ACK 
                                        {
                                            var setWindowsCredentialsAck = MessageBaseHelper.UnpackMessage<SetWindowsCredentialsAck>(frameData.ToArray());
                                            Logger.Info($"RECV Set Windows Credentials ACK MSGID: {setWindowsCredentialsAck.MessageType} MSEQ: {setWindowsCredentialsAck.MSeq} TSEQ: {setWindowsCredentialsAck.TSeq} Status: {setWindowsCredentialsAck.Status}");
                                        }
                                        break;
                                    case 4108:
                                        // Receive Message 
                                        {
                                            var setWindowsCredentialsResponse = MessageBaseHelper.UnpackMessage<SetWindowsCredentialsResponse>(frameData.ToArray());
                                            Logger.Info($"RECV Set Windows Credentials Response MSGID: {setWindowsCredentialsResponse.MessageType} MSEQ: {setWindowsCredentialsResponse.MSeq} TSEQ: {setWindowsCredentialsResponse.TSeq} Status: {setWindowsCredentialsResponse.Status}");

                                            // Send ACK 
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateSetWindowsCredentialsResponseAck(setWindowsCredentialsResponse.MSeq, setWindowsCredentialsResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                    case 4020:
                                        // Receive ACK 
                                        {
                                            var cardPurchaseTransactionAck = MessageBaseHelper.UnpackMessage<CardPurchaseTransactionAck>(frameData.ToArray());
                                            Logger.Info($"RECV Card Purchase Transaction ACK MSGID: {cardPurchaseTransactionAck.MessageType} MSEQ: {cardPurchaseTransactionAck.MSeq} TSEQ: {cardPurchaseTransactionAck.TSeq} Status: {cardPurchaseTransactionAck.Status}");
                                        }
                                        break;
                                    // The last SERENITY device message. Like the others, it is
                                    // answered with CARD_ACK_SUCCESS before the notification is
                                    // raised.
                                    case 4110:
                                        // Receive Message 
                                        {
                                            var cardPurchaseTransactionResponse = MessageBaseHelper.UnpackMessage<CardPurchaseTransactionResponse>(frameData.ToArray());
                                            Logger.Info($"RECV Card Purchase Transaction MSGID: {cardPurchaseTransactionResponse.MessageType} MSEQ: {cardPurchaseTransactionResponse.MSeq} TSEQ: {cardPurchaseTransactionResponse.TSeq} Status: {cardPurchaseTransactionResponse.Status}");

                                            // Send ACK 
                                            {
                                                GarraNorAckType ack = GarraNorAckType.CARD_ACK_SUCCESS;
                                                var packetsSendMessage = GetPacket(DeviceEndpointType.SERENITY, SerenityMessage.CreateCardPurchaseTransactionResponseAck(cardPurchaseTransactionResponse.MSeq, cardPurchaseTransactionResponse.TSeq, (int)ack), true);
                                                await SendCommand(deviceAddress, packetsSendMessage);
                                            }
                                        }
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex.Message ?? "");
                            }
                            break;
                        // SCREEN acknowledgements carry no TSeq. Both are only logged,
                        // RequestScreen with its screen name and screen message.
                        case DeviceEndpointType.SCREEN:
                            try
                            {
                                switch (messageBase.MessageType)
                                {
                                    case 15011:
                                        // Receive ACK 
                                        {
                                            var keyPressAck = MessageBaseHelper.UnpackMessage<KeyPressAck>(frameData.ToArray());
                                            Logger.Info($"RECV KeyPress ACK MSGID: {keyPressAck.MessageType} MSEQ: {keyPressAck.MSeq} Status: {keyPressAck.Status}");
                                        }
                                        break;
                                    case 15012:
                                        // Receive ACK 
                                        {
                                            var requestScreenAck = MessageBaseHelper.UnpackMessage<RequestScreenAck>(frameData.ToArray());
                                            Logger.Info($"RECV RequestScreen ACK MSGID: {requestScreenAck.MessageType} MSEQ: {requestScreenAck.MSeq} ScreenName: {requestScreenAck.ScreenName} ScreenMessage: {requestScreenAck.ScreenMessage}");
                                        }
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex.Message ?? "");
                            }
                            break;
                    }
                }

                // Built for every packet that reaches this point, whether or not its message type
                // was recognised, and after any acknowledgement has been sent. An exception before
                // the dispatch, for example during frame reassembly or the base unpack, jumps to
                // the outer catch, and then no notification is raised.
                var ev = new PacketReceivedArgs
                {
                    DeviceAddress = deviceAddress,
                    Packet = packet
                };
                PacketNotification?.Invoke(ev);
            }
            catch (Exception ex)
            {
                // Only the message text is logged. The exception does not reach the poll handler,
                // which continues with the next packet.
                Logger.Error(ex.Message ?? "");
            }
        }
    }
}
