/*
 * Keeps one card's Bluetooth LE link usable. It opens the card's allowed GATT services, wraps each
 * in a DeviceService, enables notifications and probes the session before a connect counts as
 * good. SendCommand and SendStatus mark the link as active, take a throughput-optimised connection
 * parameter request and wait briefly for it to take effect. A 2-second timer releases that request
 * after 10 idle seconds and lets an unpaired card's link go after 30. Disconnects from the status
 * and session events set a reconfigure flag, and reconnects claim it to re-enable notifications. A
 * single-slot gate keeps initialisation, reconfiguration and cleanup from running at the same
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;
using DorlaDex.Common.TransferService.BluetoothLE.Consts;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;
using DorlaDex.Common.TransferService.Core.Consts;
using TransferService.Core.Interfaces;
using DorlaDex.Common.Utilities;

namespace DorlaDex.Common.TransferService.BluetoothLE.Models
{
    public class Device : DorlaDex.Common.TransferService.Core.Models.DeviceBase
    {
        /// <summary>
        /// Held by InitializeServiceAsync, ReConfigureServicesAsync and CleanupAsync. SemaphoreSlim
        /// is not re-entrant, so code that already holds it must call CleanupInternalAsync
        /// directly; calling CleanupAsync from inside would wait on itself.
        /// </summary>
        private readonly SemaphoreSlim _deviceGate = new(1, 1);
        private IServiceConfig serviceConfig;
        /// <summary>
        /// Once DisconnectAsync sets this, InitializeServiceAsync throws OperationCanceledException
        /// instead of connecting. That includes a call already queued on the gate.
        /// </summary>
        private volatile bool _disconnecting;
        /// <summary>
        /// 0 or 1, swapped with Interlocked so that only the first DeviceInvalidated notification
        /// from any service is acted on and forwarded.
        /// </summary>
        private int invalidated;
        /// <summary>
        /// Kept as an int so it can go through Volatile.Read/Write. Notification handlers and
        /// callers may be on different threads.
        /// </summary>
        private int receivedFromDevice;
        private GattCharacteristic fidoWriteCharacteristic;
        public DeviceInformation deviceInformation;
        public BluetoothLEDevice bluetoothLEDevice;
        /// <summary>
        /// Last address read successfully. It is returned when reading BluetoothAddress throws, so
        /// logs and notifications still carry an address.
        /// </summary>
        private ulong deviceAddressCache;
        /// <summary>
        /// Guards connectionParametersRequest, lastLinkActivity and
        /// connectionParametersSettledAfter, which the send path and the timer thread both touch.
        /// </summary>
        private readonly object connectionParametersLock = new();
        /// <summary>
        /// Non-null while a throughput-optimised preference is held. Disposing it gives the
        /// preference up.
        /// </summary>
        private BluetoothLEPreferredConnectionParametersRequest connectionParametersRequest;
        private DateTime lastLinkActivity = DateTime.MinValue;
        /// <summary>
        /// Deadline before which a send should not go out, because the parameter change may still
        /// be landing. MinValue means there is nothing to wait for.
        /// </summary>
        private DateTime connectionParametersSettledAfter = DateTime.MinValue;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. The handler therefore reads
        /// shared state under connectionParametersLock.
        /// </summary>
        private readonly System.Timers.Timer linkActivityTimer;
        /// <summary>
        /// The timer only checks every 2 seconds. A request is therefore released between 10 and
        /// about 12 seconds after the last activity.
        /// </summary>
        private const int LinkIdleReleaseSeconds = 10;
        private const int ConnectionParametersSettleMs = 300;
        /// <summary>
        /// Static initialisers, so each API probe runs once per process and is shared by all
        /// devices.
        /// </summary>
        private static readonly bool ConnectionParametersSupported = IsConnectionParametersSupported();
        private static readonly bool ConnectionIntervalReadable = IsConnectionIntervalReadable();
        // A link to an unpaired card that carries no traffic is released after this long,
        // so the card can advertise again.
        private const int UnpairedLinkIdleDropSeconds = 30;
        /// <summary>
        /// 0 or 1, set on disconnect and claimed on reconnect through Interlocked.Exchange.
        /// </summary>
        private int reconfigurePending;
        /// <summary>
        /// These three fields are read and written only under rejoinLock.
        /// </summary>
        private bool reconfiguring;
        private DateTime reconfigureStarted = DateTime.MinValue;
        private DateTime reconfigureFinished = DateTime.MinValue;
        // How long a re-join may be re-enabling notifications before anything else is
        // allowed to send.
        private const int RejoinInProgressMaxSeconds = 15;
        // Covers the time just after the re-join has finished.
        private const int RejoinSettledGraceSeconds = 3;
        private readonly object rejoinLock = new();

        public override string DeviceId
        {
            get
            {
                // Empty once DisconnectAsync has cleared deviceInformation.
                return deviceInformation != null ? deviceInformation.Id : string.Empty;
            }
        }

        public override string DeviceName
        {
            get
            {
                return deviceInformation != null ? deviceInformation.Name : string.Empty;
            }
        }

        public override ulong DeviceAddress
        {
            get
            {
                // Copied to a local so a concurrent cleanup that nulls the field cannot cause a
                // null dereference between the check and the read.
                var device = bluetoothLEDevice;
                if (device == null)
                {
                    // 0 when there is no device object. This is the case after cleanup, when the
                    // field has been set to null.
                    return 0;
                }
                try
                {
                    deviceAddressCache = device.BluetoothAddress;
                }
                catch (Exception)
                {
                }
                // If the read threw, this is the last good value, or 0 if no read ever succeeded.
                return deviceAddressCache;
            }
        }

        public bool ConnectedOverSurvivingLink { get; set; }

        // Whether anything has been received from the device since this instance connected.
        public bool ReceivedFromDevice
        {
            // Non-zero once OnServiceNotification has seen ReceivedFromDevice or GotDeviceData.
            get { return Volatile.Read(ref receivedFromDevice) != 0; }
        }

        public Device(ILogger Logger, IServiceConfig serviceConfig) : base(Logger)
        {
            this.serviceConfig = serviceConfig;
            // The timer starts and stops with link activity rather than being disposed.
            linkActivityTimer = new System.Timers.Timer(2000);
            linkActivityTimer.AutoReset = true;
            linkActivityTimer.Elapsed += LinkActivityTimer_Elapsed;
        }

        private static bool IsConnectionParametersSupported()
        {
            try
            {
                // Probing with ApiInformation lets Windows builds without this method skip the
                // request instead of failing when it is called.
                return Windows.Foundation.Metadata.ApiInformation.IsMethodPresent(
                    "Windows.Devices.Bluetooth.BluetoothLEDevice", "RequestPreferredConnectionParameters");
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool IsConnectionIntervalReadable()
        {
            try
            {
                return Windows.Foundation.Metadata.ApiInformation.IsMethodPresent(
                    "Windows.Devices.Bluetooth.BluetoothLEDevice", "GetConnectionParameters");
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Reports the link's actual negotiated interval, latency and supervision timeout.
        // Logged when the throughput request is taken and when it is released.
        private void LogConnectionInterval(BluetoothLEDevice device, string when)
        {
            if (!ConnectionIntervalReadable || device == null)
            {
                return;
            }
            try
            {
                var parameters = device.GetConnectionParameters();
                if (parameters == null)
                {
                    return;
                }
                // A zero interval is reported as not connected rather than logged with the real
                // parameters.
                if (parameters.ConnectionInterval == 0)
                {
                    // Not an error - the link is simply not up.
                    Logger.Debug($"Connection parameters on {DeviceAddress:X12} {when} came back empty - not connected");
                    return;
                }
                // The interval unit is 1.25ms and the supervision timeout 10ms.
                Logger.Info($"Connection parameters on {DeviceAddress:X12} {when}: interval {parameters.ConnectionInterval * 1.25:F2}ms latency {parameters.ConnectionLatency} timeout {parameters.LinkTimeout * 10}ms");
            }
            catch (Exception ex)
            {
                Logger.Debug("LogConnectionInterval " + ex.Message);
            }
        }

        // Logs the pairing state as handed to the connect, as seen on the device object
        // and as re-read now.
        private async Task LogPairingState(DeviceInformation deviceInformation)
        {
            try
            {
                var cached = deviceInformation?.Pairing == null ? "none" : deviceInformation.Pairing.IsPaired.ToString();
                var fromDevice = bluetoothLEDevice?.DeviceInformation;
                var onDeviceObject = fromDevice?.Pairing == null ? "none" : fromDevice.Pairing.IsPaired.ToString();
                var deviceId = bluetoothLEDevice?.DeviceId ?? string.Empty;
                var reread = "not read";
                // With no device id there is nothing to re-read, so the third value stays "not
                // read".
                if (!string.IsNullOrEmpty(deviceId))
                {
                    try
                    {
                        var info = await DeviceInformation.CreateFromIdAsync(deviceId);
                        reread = info?.Pairing == null ? "none" : info.Pairing.IsPaired.ToString();
                    }
                    catch (Exception ex)
                    {
                        reread = "threw (" + ex.Message + ")";
                    }
                }
                Logger.Info($"Device pairing status for {DeviceAddress:X12} - as handed to the connect {cached}, on the device object {onDeviceObject}, re-read now {reread}");
                if (fromDevice?.Pairing != null && fromDevice.Pairing.IsPaired)
                {
                    Logger.Debug($"Pairing Level {fromDevice.Pairing.ProtectionLevel}");
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("LogPairingState " + ex.Message);
            }
        }

        public async Task<byte[]> ReadStatusRegisterAsync()
        {
            // Picks the first DeviceService whose UUID matches the Garranor service. Returns null
            // when Services is null or holds no such service.
            var garranor = Services?.OfType<DeviceService>().FirstOrDefault(x => x.ServiceUuidMatch(GattGUID.GarranorCommsService));
            if (garranor == null)
            {
                return null;
            }
            return await garranor.ReadStatusRegisterAsync();
        }

        // Stamps the link as just used and makes sure the connection parameter request
        // is held. Called on every send rather than only on the first, so the idle timeout
        // runs from the last time the link was actually used.
        private void NoteLinkActivity()
        {
            bool stampSettleTime = false;
            lock (connectionParametersLock)
            {
                lastLinkActivity = DateTime.Now;
                if (connectionParametersRequest == null && ConnectionParametersSupported)
                {
                    var device = bluetoothLEDevice;
                    if (device != null)
                    {
                        try
                        {
                            connectionParametersRequest = device.RequestPreferredConnectionParameters(BluetoothLEPreferredConnectionParameters.ThroughputOptimized);
                            Logger.Debug($"Requested throughput optimised connection parameters: {connectionParametersRequest?.Status}");
                            LogConnectionInterval(device, "as the request was taken");
                            // A null request is treated as not taken, so no settle wait is set for
                            // it.
                            stampSettleTime = connectionParametersRequest != null;
                            if (stampSettleTime)
                            {
                                connectionParametersSettledAfter = DateTime.Now.AddMilliseconds(ConnectionParametersSettleMs);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug("RequestPreferredConnectionParameters " + ex.Message);
                            // Left null so the next send tries again.
                            connectionParametersRequest = null;
                        }
                    }
                }
            }
            // Started outside the lock, because the timer's own handler takes the same lock.
            if (!StartLinkActivityTimer() && stampSettleTime)
            {
                // The timer could not run, so nothing would ever release the request.
                // Release it outright.
                ReleaseConnectionParameters();
            }
        }

        /// <summary>
        /// Works out the remaining wait under the lock and awaits it outside, since C# does not
        /// allow await inside a lock. Example: request taken at T, send at T+100ms, so it waits
        /// about 200ms. The deadline is cleared only by a later call that finds it has passed.
        /// </summary>
        private async Task SettleConnectionParameters()
        {
            TimeSpan wait;
            lock (connectionParametersLock)
            {
                if (connectionParametersSettledAfter == DateTime.MinValue)
                {
                    // Nothing to wait for.
                    return;
                }
                // Several sends in the settle window each wait only the time that remains.
                wait = connectionParametersSettledAfter - DateTime.Now;
                if (wait <= TimeSpan.Zero)
                {
                    connectionParametersSettledAfter = DateTime.MinValue;
                    return;
                }
            }
            Logger.Debug($"Letting the connection parameter change land on {DeviceAddress:X12} before the send ({wait.TotalMilliseconds:F0}ms)");
            await Task.Delay(wait);
        }

        // Returns false rather than throwing - a dead timer must not cost a send.
        private bool StartLinkActivityTimer()
        {
            try
            {
                linkActivityTimer.Start();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Debug("StartLinkActivityTimer " + ex.Message);
                return false;
            }
        }

        private void StopLinkActivityTimer()
        {
            try
            {
                linkActivityTimer.Stop();
            }
            catch (Exception ex)
            {
                Logger.Debug("StopLinkActivityTimer " + ex.Message);
            }
        }

        // Releases the throughput optimised connection parameter request.
        private void ReleaseConnectionParameters()
        {
            // Dropping the preference is done by disposing the request object.
            lock (connectionParametersLock)
            {
                if (connectionParametersRequest == null)
                {
                    return;
                }
                try
                {
                    // Logged before disposal, so it shows the interval the request produced.
                    LogConnectionInterval(bluetoothLEDevice, "after the traffic it was taken for");
                    connectionParametersRequest.Dispose();
                    Logger.Debug("Released throughput optimised connection parameters");
                }
                catch (Exception ex)
                {
                    Logger.Debug("ReleaseConnectionParameters " + ex.Message);
                }
                // Nulled even if Dispose threw, so the next activity takes a fresh request.
                connectionParametersRequest = null;
                // The link now falls back to other parameters, so the next send also waits 300ms
                // for that change.
                connectionParametersSettledAfter = DateTime.Now.AddMilliseconds(ConnectionParametersSettleMs);
            }
        }

        // Releases the connection parameter request once the link has gone quiet.
        private void LinkActivityTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                double idleSeconds;
                bool holdingRequest;
                lock (connectionParametersLock)
                {
                    // Takes a snapshot under the lock. ReleaseConnectionParameters takes the lock
                    // itself.
                    idleSeconds = (DateTime.Now - lastLinkActivity).TotalSeconds;
                    holdingRequest = connectionParametersRequest != null;
                }
                if (holdingRequest && idleSeconds >= LinkIdleReleaseSeconds)
                {
                    ReleaseConnectionParameters();
                    holdingRequest = false;
                }
                if (DropUnpairedIdleLink(idleSeconds))
                {
                    return;
                }
                // The timer keeps running for an unpaired card, even with no request held, so the
                // 30-second drop can still be reached.
                if (!holdingRequest && !IsUnpaired())
                {
                    // Nothing left for this to watch.
                    StopLinkActivityTimer();
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("LinkActivityTimer_Elapsed " + ex.Message);
            }
        }

        private bool IsUnpaired()
        {
            // Returns false when there is no DeviceInformation or the Pairing read throws. An
            // unknown pairing state therefore keeps the link.
            var information = deviceInformation;
            if (information == null)
            {
                return false;
            }
            try
            {
                return !information.Pairing.IsPaired;
            }
            catch (Exception ex)
            {
                Logger.Debug("IsUnpaired " + ex.Message);
                return false;
            }
        }

        // The link is only released when the card is not paired and no command is in progress.
        private bool DropUnpairedIdleLink(double idleSeconds)
        {
            if (idleSeconds < UnpairedLinkIdleDropSeconds || !IsUnpaired())
            {
                return false;
            }
            // With no services there is nothing to check for in-progress commands, and the link is
            // kept.
            var all = Services;
            if (all == null || all.Count == 0)
            {
                return false;
            }
            // Iterates over a snapshot (ToList) so a change to Services during the loop cannot
            // throw. The cast holds because InitializeServiceAsync adds only DeviceService
            // objects.
            foreach (var service in all.ToList())
            {
                if (((DeviceService)service).CommandInProgress())
                {
                    return false;
                }
            }
            // Stops the timer and raises LinkIdleReleased. The link itself is not closed in this
            // method.
            StopLinkActivityTimer();
            Logger.Info($"Link for {DeviceAddress:X12} idle for {idleSeconds:F0}s and the card is not paired - letting it go so the card can advertise again");
            OnDeviceNotification(new NotificationArgs
            {
                NotificationType = NotificationType.LinkIdleReleased,
                DeviceAddress = DeviceAddress
            });
            return true;
        }

        private void ArmReconfigure()
        {
            // Called on every disconnect from either the connection status event or the session
            // event.
            Volatile.Write(ref reconfigurePending, 1);
        }

        private bool TryClaimReconfigure()
        {
            // Exchange returns the old value and leaves 0. When the session event and the
            // connection status event both report the reconnect, only one of them sees 1 and
            // starts the reconfigure.
            return Interlocked.Exchange(ref reconfigurePending, 0) == 1;
        }

        // True while notifications are being re-enabled after a reconnect, and for a short
        // grace period after that.
        public bool SessionRejoinInProgress
        {
            // Example: a rejoin that finished at T reads true at T+2s and false at T+4s. A rejoin
            // still running after 15 seconds stops counting as in progress.
            get
            {
                lock (rejoinLock)
                {
                    if (reconfiguring &&
                        (DateTime.Now - reconfigureStarted).TotalSeconds <= RejoinInProgressMaxSeconds)
                    {
                        return true;
                    }
                    // Ended moments ago - still treated as in progress.
                    return reconfigureFinished != DateTime.MinValue &&
                        (DateTime.Now - reconfigureFinished).TotalSeconds <= RejoinSettledGraceSeconds;
                }
            }
        }

        public override async Task SendCommand(byte[] buffer, GattServiceEndpointType gattServiceEndpointType)
        {
            // Noted before the settle wait, so any request taken here has set its deadline before
            // SettleConnectionParameters reads it.
            NoteLinkActivity();
            // A freshly requested parameter set takes a moment to land.
            await SettleConnectionParameters();
            await base.SendCommand(buffer, gattServiceEndpointType);
        }

        public override async Task SendStatus(byte[] buffer)
        {
            NoteLinkActivity();
            await SettleConnectionParameters();
            await base.SendStatus(buffer);
        }

        private void OnServiceNotification(NotificationArgs e)
        {
            // Incoming data counts as link activity too, so a card that only answers keeps the
            // request and is not treated as idle.
            if (e.NotificationType == NotificationType.ReceivedFromDevice || e.NotificationType == NotificationType.GotDeviceData) 
            {
                Volatile.Write(ref receivedFromDevice, 1);
                NoteLinkActivity();
            }

            if (e.NotificationType == NotificationType.DeviceInvalidated )
            {
                // A second DeviceInvalidated, for example from another service, returns here
                // without being forwarded.
                if (Interlocked.Exchange(ref invalidated, 1) != 0)
                    return;

                deviceOnline = false;
                deviceReady = false;
            }

            OnDeviceNotification(e);

            if (e.NotificationType == NotificationType.WriteClientComplete)
            {
                // Runs after the notification is forwarded, so handlers see the write result
                // before deviceOnline is corrected.
                RefreshDeviceOnline();
            }
        }

        // After a write completes, the connection status the stack holds is read back
        // so that deviceOnline matches it.
        private void RefreshDeviceOnline()
        {
            var device = bluetoothLEDevice;
            if (device == null)
            {
                return;
            }
            // With no services the device is mid-cleanup or not yet initialised, and deviceOnline
            // is left alone.
            if (Services == null || Services.Count == 0)
            {
                return;
            }
            try
            {
                var online = device.ConnectionStatus == BluetoothConnectionStatus.Connected;
                if (online != deviceOnline)
                {
                    Logger.Debug($"Send did not complete, but connection status is {device.ConnectionStatus} - device online { online }");
                    deviceOnline = online;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("RefreshDeviceOnline " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when every allowed service opened, enabled notifications and answered
        /// the session probe. With init true it sets initializing. initializing is cleared only on
        /// success. While it stays set, a later call returns false at once and Disconnect and
        /// CleanupAsync skip their work. RetryInitializeService clears it before calling again with
        /// init false.
        /// </summary>
        public async Task<bool> InitializeServiceAsync(bool init, bool reconnect)
        {
            await _deviceGate.WaitAsync();
            try
            {
                bool initialisedConnect = false;

                if (_disconnecting) throw new OperationCanceledException();

                if (initializing)
                {
                    return false;
                }

                if (init)
                {
                    // The retry window in RetryInitializeService is measured from here. Retries
                    // pass init false, so this is not reset by them.
                    connectionStartTime = DateTime.Now;
                    initializing = true;
                }

                Logger.Debug("InitializeServiceAsync for device " + deviceInformation?.Name + " with id " + deviceInformation?.Id);

                if (deviceInformation == null)
                {
                    Logger.Debug("Device information is null");
                    return false;
                }

                try
                {

                    Logger.Debug($"isServiceInitialized {isServiceInitialized}");
                    // When ever we attempt to initialise the services again
                    // we need to call cleanup first to make sure that we are not doubling up our services.
                    if (isServiceInitialized == true)
                    {
                        Logger.Debug("InitializeServiceAsyncCallingCleanUp");
                        // Uses the internal cleanup because this method already holds the gate.
                        // The device object is held aside, so the cleanup does not dispose it
                        // and this initialise can open the services again on it.
                        var device = bluetoothLEDevice;
                        bluetoothLEDevice = null;
                        await CleanupInternalAsync();
                        bluetoothLEDevice = device;
                    }

                    if (bluetoothLEDevice != null)
                    {
                        deviceOnline = bluetoothLEDevice.ConnectionStatus == BluetoothConnectionStatus.Connected;
                        Logger.Debug($"BluetoothConnectionStatus {bluetoothLEDevice.ConnectionStatus}");
                        // Removed first, so a retry does not attach the handler a second time.
                        bluetoothLEDevice.ConnectionStatusChanged -= bluetoothLEDevice_ConnectionStatusChanged;
                        bluetoothLEDevice.ConnectionStatusChanged += bluetoothLEDevice_ConnectionStatusChanged;

                        Logger.Debug("GetGattServicesForUuidAsync");
                        // On reconnect the services are read from the card instead of the cache,
                        // since cached handles may no longer match what the card answers to.
                        var mode = reconnect ? BluetoothCacheMode.Uncached : BluetoothCacheMode.Cached;
                        Logger.Debug($"GetGattServicesAsync {mode} (reconnect {reconnect})");
                        var result = await bluetoothLEDevice.GetGattServicesAsync(mode);

                        if (result.Status == GattCommunicationStatus.Success)
                        {
                            var services = result.Services;
                            Logger.Debug($"Found {services.Count} services");

                            if (deviceInformation == null)
                            {
                                var dev = bluetoothLEDevice?.DeviceInformation;
                                if (dev != null)
                                {
                                    deviceInformation = dev;
                                }
                            }
                            await LogPairingState(deviceInformation);
                            var allowedServices = new List<Guid>()
                            {
                                GattGUID.GarranorCommsService,
                            };
                            // ConnectFido adds the FIDO service to what must come up. If the card
                            // exposes SERVICE_UUID, that single service replaces the whole list.
                            if (ConnectFido)
                            {
                                allowedServices.Add(GattGUID.FidoCommsService);
                            }

                            // Do this after all the initial scrubbing done above (may not be needed but it is what is specified by BLe Library for v1)
                            if (services.FirstOrDefault(x => x.Uuid.Equals(GattGUID.SERVICE_UUID)) != null)
                            {
                                allowedServices = new List<Guid>()
                                {
                                    GattGUID.SERVICE_UUID,
                                };
                            }

                            List<GattDeviceService> invalid = new List<GattDeviceService>();

                            foreach (var service in services)
                            {
                                if (allowedServices.Contains(service.Uuid))
                                {
                                    // The open status is only logged. Whether the service is
                                    // usable is decided by the configure and probe below.
                                    var openStatus = await service.OpenAsync(GattSharingMode.SharedReadAndWrite);
                                    Logger.Debug($"Gatt Open Status {openStatus}");
                                    Logger.Debug($"Found EXPECTED Service with Uuid {service.Uuid}");
                                    isServiceInitialized = true;
                                    // MaintainConnection and the session status handler are set
                                    // only for paired cards. Unpaired links are not held open, and
                                    // session events are not heard for them.
                                    if (service.Session.CanMaintainConnection && bluetoothLEDevice.DeviceInformation.Pairing.IsPaired)
                                    {
                                        service.Session.MaintainConnection = true;
                                        service.Session.SessionStatusChanged += Session_SessionStatusChanged;
                                        OnDeviceNotification(new NotificationArgs { NotificationType = NotificationType.Connected, DeviceAddress = DeviceAddress });
                                        Logger.Info($"MaintainConnection on for {DeviceAddress:X12}");
                                    }
                                    else
                                    {
                                        Logger.Info($"MaintainConnection off for {DeviceAddress:X12} - canMaintain {service.Session.CanMaintainConnection} paired {bluetoothLEDevice.DeviceInformation.Pairing.IsPaired}");
                                    }
                                    // Both lengths come from this session's MaxPduSize less the
                                    // overhead. With several services, the last one in the loop
                                    // sets the values that remain.
                                    DataTransmission.TXMTULength = service.Session.MaxPduSize - DataTransmission.MTUOverhead;
                                    DataTransmission.RXMTULength = service.Session.MaxPduSize - DataTransmission.MTUOverhead;
                                    Logger.Debug($"MTU Length is TX {DataTransmission.GetTXMTULength(serviceConfig.OverrideMTUSize)} bytes RX {DataTransmission.GetRXMTULength(0)} bytes");

                                    var deviceService = new DeviceService(Logger, serviceConfig)
                                    {
                                        deviceAddress = DeviceAddress,
                                        service = service,
                                    };
                                    // Subscribed before configuring, so notifications raised while
                                    // notifications are being enabled already reach
                                    // OnServiceNotification.
                                    deviceService.DeviceNotification += OnServiceNotification;
                                    bool sessionUp = false;
                                    if (await deviceService.ConfigureServiceForNotifications(reconnect))
                                    {
                                        sessionUp = await deviceService.ProbeSessionAsync();
                                        if (!sessionUp)
                                        {
                                            Logger.Error($"Session on {DeviceAddress:X12} came up on cached services the card does not answer for - failing the connect so it is rebuilt");
                                        }
                                    }
                                    if (sessionUp)
                                    {
                                        connectionRetryCount = 0;
                                        deviceReady = true;
                                        if (deviceInformation != null && deviceInformation.Properties.ContainsKey(DeviceInformationProperties.IsConnected))
                                        {
                                            connected = Convert.ToBoolean(deviceInformation.Properties[DeviceInformationProperties.IsConnected]);
                                        }
                                        if (IsConnected())
                                        {
                                            OnDeviceNotification(new NotificationArgs { NotificationType = NotificationType.DeviceComingOnline, DeviceAddress = DeviceAddress });
                                        }
                                        // Added only when the probe answered, which makes the
                                        // count check below a test that every allowed service
                                        // fully came up.
                                        Services.Add(deviceService);
                                    }
                                    else
                                    {
                                        // A service that failed is cleaned up and left out of
                                        // Services, which makes the count check fail.
                                        deviceService.CleanUp();
                                        Logger.Debug("Invalid Status");
                                    }
                                }
                                else
                                {
                                    Logger.Debug($"Found Unknown Service with Uuid {service.Uuid}");
                                    invalid.Add(service);
                                }
                            }

                            // Services not on the allowed list are disposed, so their handles are
                            // not kept.
                            foreach (var inv in invalid)
                            {
                                DisposeService(inv);
                            }

                            // Example: with ConnectFido, both services must pass for 2 to equal 2.
                            // If FIDO fails the probe, 1 does not equal 2 and the method returns
                            // false with initializing still set.
                            if (Services.Count == allowedServices.Count)
                            {
                                initialisedConnect = true;
                                deviceOnline = true;
                                Logger.Debug($"BluetoothConnectionStatus {bluetoothLEDevice?.ConnectionStatus}");
                            }

                        }
                        else
                        {
                            // This path raises no notification and returns false.
                            Logger.Debug($"Device unreachable with status {result.Status}");
                            if (result.ProtocolError != null)
                            {
                                Logger.Debug($"GattResult Protocol Error {result.ProtocolError} {result.ProtocolError.Value:X2}");
                            }
                        }
                    }
                    else
                    {
                        Logger.Debug("Service is null");
                        OnDeviceNotification(new NotificationArgs { NotificationType = NotificationType.ConnectionFailed, DeviceAddress = DeviceAddress });
                    }

                    if (fidoWriteCharacteristic != null)
                    {
                        await Task.Delay(5000);
                        var data = new byte[] { 0x83, 0x00, 0x01, 0x04 };
                        var status = await fidoWriteCharacteristic.WriteValueAsync(data.AsBuffer());
                        Logger.Debug($"Write Characteristic Status {status}");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception raises an Error notification and returns false.
                    Logger.Debug("ExceptionInitializeServiceAsync " + ex.Message);
                    OnDeviceNotification(new NotificationArgs { NotificationType = NotificationType.Error, DeviceAddress = DeviceAddress });
                }
                finally
                {
                    if (initialisedConnect)
                    {
                        initializing = false;
                    }
                }
                return initialisedConnect;
            } 
            finally
            {
                _deviceGate.Release();
            }
        }

        private void DisposeService(GattDeviceService gattDeviceService)
        {
            if (gattDeviceService == null) return;
            try
            {
                gattDeviceService.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Debug("DisposeService " + ex.Message);
            }
        }

        /// <summary>
        /// The whole body is in try/catch because an exception escaping an async void handler
        /// cannot be caught by any caller.
        /// </summary>
        private async void Session_SessionStatusChanged(GattSession sender, GattSessionStatusChangedEventArgs args)
        {
            try
            {
                NotificationType notificationType = args.Status == GattSessionStatus.Active? NotificationType.Connected : NotificationType.Disconnected;
                Logger.Debug($"Session_SessionStatusChanged {args.Status}");
                if (args.Status == GattSessionStatus.Active)
                {
                    if (bluetoothLEDevice != null)
                    {
                        // Awaited before the reconfigure starts, so the access request comes
                        // first.
                        var result = await bluetoothLEDevice.RequestAccessAsync();
                        Logger.Debug($"DeviceAccessStatus {result}");
                    }
                    if (TryClaimReconfigure())
                    {
                        // Not awaited. The handler returns while the reconfigure waits for the
                        // gate.
                        _ = ReConfigureServicesAsync();
                    }
                }
                else
                {
                    // Any non-Active status arms the reconfigure for the next Active.
                    ArmReconfigure();
                }
                OnDeviceNotification(new NotificationArgs { NotificationType = notificationType, DeviceAddress = DeviceAddress });
            }
            catch (Exception ex)
            {
                Logger.Debug("Session_SessionStatusChanged " + ex.Message);
            }
        }

        // This is called either if a disconnect callback is received, a connect callback is received, or the connection fails within 5 retries.
        public async Task<bool> RetryInitializeService(bool unpair, bool reconnect = false)
        {
            // Does anything only while initializing is still set from an attempt that did not
            // complete. Otherwise it logs and returns false.
            bool initialised = false;
            if (deviceInformation != null)
            { 
                // Done to clean up the dictionary of available services
                await CleanupAsync();

                if (initializing)
                {
                    if (deviceInformation.Pairing.IsPaired && unpair == true)
                    {
                        Logger.Debug("Unpairing");
                        var result = await deviceInformation.Pairing.UnpairAsync();
                        Logger.Debug($"Unpairing status {result.Status}");

                        // Re-reads DeviceInformation up to five times, 500ms apart, then waits 2
                        // seconds once it shows unpaired. That is at most about 4.5 seconds before
                        // the retry.
                        for (int c = 0; c < 5; c++)
                        {
                            Logger.Debug("Waiting for pairing status to update");
                            await Task.Delay(500);
                            deviceInformation = await DeviceInformation.CreateFromIdAsync(deviceInformation.Id);
                            if (!deviceInformation.Pairing.IsPaired)
                            {
                                // Quick wait after unpairing to allow the devices to settle
                                await Task.Delay(2000);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Just in case it's not gone away
                        await Task.Delay(1000);
                    }

                    // Cleared so InitializeServiceAsync does not return false straight away
                    // because initializing is set.
                    initializing = false;
                    if (reconnect)
                    {
                        var seconds = (DateTime.Now - connectionStartTime).TotalSeconds;
                        // Retries while fewer than 3 attempts have been made or less than 30
                        // seconds have passed. Example: attempt 5 at 20s still retries, while
                        // attempt 3 at 31s stops. Without reconnect, no retry is made and false is
                        // returned.
                        if (connectionRetryCount < 3 || seconds < 30)
                        {
                            Logger.Debug($"Retrying attempt {++connectionRetryCount}, seconds {seconds}");
                            initialised = await InitializeServiceAsync(false, reconnect);
                        }
                        else
                        {
                            Logger.Debug("Retry attempts exceeded");
                        }
                    }
                }
                else
                {
                    Logger.Debug("Not connected");
                }
            }
            return initialised;
        }

        // After Windows has done its own Reconnect the services end up without ReceiveNotifications enabled.
        // Batery Level still works because of bond so a notification from the bonded client characteristic is still
        // sent to the device. But since the client characteristic has not key size the data is sent in the clear.
        // When ReceiveNotifications is called the keysize is redelared which fixes the problem.
        //
        // The flag is set on every disconnect and claimed when the connection comes back.
        private void bluetoothLEDevice_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            try
            {
                switch (sender.ConnectionStatus)
                {
                    // Sets the flag before raising DeviceGoingOffline, so a handler that reacts to
                    // the notification finds the reconfigure already pending.
                    case BluetoothConnectionStatus.Disconnected:
                        Logger.Debug("BluetoothConnectionStatus Disconnected");
                        ArmReconfigure();
                        {
                            deviceOnline = false;
                            OnDeviceNotification(new NotificationArgs { NotificationType = NotificationType.DeviceGoingOffline, DeviceAddress = DeviceAddress });
                        }
                        break;
                    case BluetoothConnectionStatus.Connected:
                    {
                        Logger.Debug("BluetoothConnectionStatus Connected");
                        deviceOnline = true;
                        OnDeviceNotification(new NotificationArgs { NotificationType = NotificationType.DeviceComingOnline, DeviceAddress = DeviceAddress });
                        // Claimed after DeviceComingOnline is raised, and only one of the two
                        // event handlers gets the claim.
                        if (TryClaimReconfigure())
                        {
                            _ = ReConfigureServicesAsync();
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("bluetoothLEDevice_ConnectionStatusChanged exception " + ex.Message);
                OnDeviceNotification(new NotificationArgs { NotificationType = NotificationType.Exception, DeviceAddress = DeviceAddress, Exception = ex });
            }
        }

        /// <summary>
        /// Sets reconfiguring before waiting for the gate, so SessionRejoinInProgress already
        /// reports true while this waits behind an initialise or cleanup.
        /// </summary>
        async Task ReConfigureServicesAsync()
        {
            lock (rejoinLock)
            {
                reconfiguring = true;
                reconfigureStarted = DateTime.Now;
            }
            // Re-enabling notifications on the services is hardware access the same as
            // everything else, so it waits for the gate.
            await _deviceGate.WaitAsync();
            try
            {
                await ReConfigureServicesInternalAsync();
            }
            finally
            {
                _deviceGate.Release();
                // Stamps the finish time even if the internal step threw, which starts the
                // 3-second grace period.
                lock (rejoinLock)
                {
                    reconfiguring = false;
                    reconfigureFinished = DateTime.Now;
                }
            }
        }

        async Task ReConfigureServicesInternalAsync()
        {
            // This local invalidated is separate from the field of the same name.
            bool completed = true;
            bool invalidated = false;
            // Works on a snapshot of Services, so cleanup clearing the list mid-loop does not
            // break iteration.
            foreach (DeviceService ds in Services.ToList())
            {
                if (ds.Invalidated)
                {
                    invalidated = true;
                    continue;
                }
                try
                {
                    if (!await ds.ReConfigureServiceForNotifications())
                    {
                        completed = false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("ReConfigureServicesAsync " + ex.Message);
                    completed = false;
                }
                // Checked again because re-enabling notifications can itself invalidate the
                // service.
                if (ds.Invalidated)
                {
                    invalidated = true;
                }
            }
            // Any invalidated service ends the method with no re-arm and no failure notification.
            // OnServiceNotification handles invalidation by marking the device offline.
            if (invalidated)
            {
                return;
            }
            if (!completed)
            {
                Logger.Error($"Notifications could not be re-enabled for {DeviceAddress:X12} after reconnecting - the card will not be able to answer on this session");
                // Put the flag back so the next connection-status change retries.
                ArmReconfigure();
                OnDeviceNotification(new NotificationArgs
                {
                    NotificationType = NotificationType.AfterReconnectFailed,
                    DeviceAddress = DeviceAddress,
                    Text = "Unable to re-enable notifications after reconnecting"
                });
            }
        }

        public override bool Disconnect()
        {
            bool disconnectSuccess = false;
            // Returns true when the disconnect has been started, not when it has finished. Returns
            // false while an initialise is in progress.
            if (initializing)
            { 
                Logger.Debug("Skipping Disconnect as Device is still Initializing"); 
            }
            else
            {
                // fire and forget
                _ = DisconnectAsync();

                disconnectSuccess = true;
            }
            return disconnectSuccess;
        }
        
        public async Task<bool> DisconnectAsync()
        {
            bool disconnectSuccess = false;
            if (initializing)
            {
                Logger.Debug("Skipping Disconnect as Device is still Initializing");
            }
            else
            {
                // Set before the cleanup waits for the gate, so an InitializeServiceAsync queued
                // behind it throws instead of reconnecting.
                _disconnecting = true;
                await CleanupAsync();
                initializing = false;
                // With no DeviceInformation, DeviceId and DeviceName become empty and
                // RetryInitializeService does nothing.
                deviceInformation = null;
                Logger.Info("Disconnected");
                disconnectSuccess = true;
            }
            return disconnectSuccess;
        }

        public void CleanUp()
        {
            // Not awaited. Callers that need cleanup finished should await CleanupAsync.
            _ = CleanupAsync();
        }

        public async Task CleanupAsync()
        {
            // Skipped while an initialise is in progress, so the connect is not torn down
            // underneath it.
            if (initializing)
            {
                Logger.Debug("Skipping Device CleanUp as Device is still Initializing");
                return;
            }

            await _deviceGate.WaitAsync();
            try
            {
                await CleanupInternalAsync();
            }
            finally
            {
                _deviceGate.Release();
            }
        }

        /// <summary>
        /// The caller must hold _deviceGate. Readiness, the timer and the parameter request go
        /// first so no new sends or idle drops start during teardown.
        /// </summary>
        private async Task CleanupInternalAsync()
        {
            Logger.Debug("Device CleanUp");
            deviceReady = false;
            StopLinkActivityTimer();
            // A request still held goes down with the link.
            ReleaseConnectionParameters();

            // Pending sends on every service are cancelled before any service is cleaned up.
            if (Services != null && Services.Count > 0)
            {
                foreach (var service in Services)
                {
                    await ((DeviceService)service).CancelSendDataAsync();
                }
            }

            if (Services != null && Services.Count > 0)
            {
                foreach (DeviceService service in Services)
                {
                    if (service.service?.Session != null)
                    {
                        // Unsubscribed before the service is cleaned up, so a late session event
                        // cannot arm or claim a reconfigure for a session that is going away.
                        service.service.Session.SessionStatusChanged -= Session_SessionStatusChanged;
                    }
                    await service.CleanupAsync();
                }
            }

            if (bluetoothLEDevice != null)
            {
                // Unsubscribed before disposal for the same reason as the session handler.
                bluetoothLEDevice.ConnectionStatusChanged -= bluetoothLEDevice_ConnectionStatusChanged;
                var deviceToDispose = bluetoothLEDevice;
                // Disposing calls the native close, which can hang, so it is given at most
                // five seconds before the handle is dropped.
                await Task.WhenAny(Task.Run(() =>
                {
                    try
                    {
                        deviceToDispose.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("Device CleanUp " + ex.Message);
                    }
                }), Task.Delay(TimeSpan.FromSeconds(5)));
                // The reference is dropped whether Dispose finished or the five seconds ran out.
                bluetoothLEDevice = null;
            }
            // Clearing Services lets the next InitializeServiceAsync count from zero when it
            // compares with the allowed list.
            Services?.Clear();
            isServiceInitialized = false;
        }
    }
}
