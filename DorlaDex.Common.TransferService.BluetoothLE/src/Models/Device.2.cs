/*
 * Wraps a Windows Bluetooth LE device for the transfer service. It opens the expected GATT
 * services and hands each one to a DeviceService, which sets up notifications. Progress, failures
 * and connection changes are reported through OnDeviceNotification. InitializeServiceAsync and
 * RetryInitializeService call each other: a failed or throwing run raises a notification, cleans
 * up, waits, and with reconnect set tries again while the retry count or elapsed time allow. State
 * held in the base class (initializing, connectionStartTime, connectionRetryCount, deviceOnline,
 * needReconfigure, Services) links these methods with the connection and session event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using DorlaDex.Common.TransferService.BluetoothLE.Consts;
using DorlaDex.Common.TransferService.Core.Consts;
using DorlaDex.Common.Utilities;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using static Windows.Devices.Bluetooth.BluetoothLEDevice;
using static Windows.Devices.Bluetooth.GenericAttributeProfile.GattSession;
using static Windows.Devices.Enumeration.DeviceInformation;

namespace DorlaDex.Common.TransferService.BluetoothLE.Models
{
    /// <summary>
    /// Needs both public fields set before InitializeServiceAsync: without deviceInformation that
    /// method returns false, and without bluetoothLEDevice no services are found and the run goes
    /// down the failure path.
    /// </summary>
    public class Device : Core.Models.DeviceBase
    {
        private Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic fidoWriteCharacteristic;
        /// <summary>
        /// Passed on to each DeviceService; its OverrideMTUSize also feeds the TX MTU length that
        /// gets logged.
        /// </summary>
        private global::TransferService.Core.Interfaces.IServiceConfig serviceConfig;

        public Windows.Devices.Enumeration.DeviceInformation deviceInformation;
        public Windows.Devices.Bluetooth.BluetoothLEDevice bluetoothLEDevice;
        /// <summary>
        /// Empty string when no device information is held, for example after Disconnect has
        /// cleared it.
        /// </summary>
        public override string DeviceId
        {
            get
            {
                if (deviceInformation == null) return string.Empty;
                return deviceInformation.Id;
            }
        }
        public override string DeviceName
        {
            get
            {
                if (deviceInformation == null) return string.Empty;
                return deviceInformation.Name;
            }
        }

        /// <summary>
        /// Zero when no BLE device is held; this value is put into every notification, so
        /// notifications raised before bluetoothLEDevice is set carry address 0.
        /// </summary>
        public override ulong DeviceAddress
        {
            get
            {
                if (bluetoothLEDevice == null) return 0;
                return bluetoothLEDevice.BluetoothAddress;
            }
        }

        public Device(ILogger Logger, global::TransferService.Core.Interfaces.IServiceConfig serviceConfig) : base(Logger)
        {
            this.serviceConfig = serviceConfig;
        }

        /// <summary>
        /// init marks a first attempt and restarts the retry clock. reconnect picks a cached GATT
        /// lookup and is passed to service configuration and to any retry. Returns true when every
        /// expected service was opened and configured, or when a chained retry succeeds.
        /// </summary>
        public async Task<bool> InitializeServiceAsync(bool init, bool reconnect)
        {
            bool success = false;
            // The initializing flag guards against overlapping runs. A call made while another is
            // running returns false without doing anything. Every run raises the flag, so a failed
            // retry can retry again; only a call with init set records the start time, and retries
            // pass false, so the 30-second window keeps counting from the first attempt.
            if (!initializing)
            {
                if (init)
                {
                    connectionStartTime = DateTime.Now;
                }
                initializing = true;

                Logger.Debug($"InitializeServiceAsync for device {deviceInformation?.Name} with id {deviceInformation?.Id}");

                if (deviceInformation == null)
                {
                    Logger.Debug($"Device information is null");
                    return false;
                }

                try
                {
                    Logger.Debug($"isServiceInitialized {isServiceInitialized}");
                    // A previous successful run is released through CleanUp before services are
                    // opened again.
                    if (isServiceInitialized)
                    {
                        Logger.Debug($"InitializeServiceAsyncCallingCleanUp");
                        CleanUp();
                    }

                    if (bluetoothLEDevice != null)
                    {
                        // Takes the current link state now; the handler subscribed next keeps
                        // deviceOnline and the notifications in step with later connects and
                        // disconnects.
                        deviceOnline = bluetoothLEDevice.ConnectionStatus == BluetoothConnectionStatus.Connected;
                        Logger.Debug($"BluetoothConnectionStatus {bluetoothLEDevice.ConnectionStatus}");
                        bluetoothLEDevice.ConnectionStatusChanged += bluetoothLEDevice_ConnectionStatusChanged;

                        Logger.Debug($"GetGattServicesForUuidAsync");
                        // On reconnect the system's cached service list is used and no new
                        // discovery is run on the device. A first connection asks Uncached, so the
                        // list comes from the device itself.
                        var cacheMode = reconnect ? BluetoothCacheMode.Cached : BluetoothCacheMode.Uncached;
                        var gattServicesList = await bluetoothLEDevice.GetGattServicesAsync(cacheMode);

                        if (gattServicesList.Status == GattCommunicationStatus.Success)
                        {
                            var services = gattServicesList.Services;
                            Logger.Debug($"Found {services.Count} services");
                            Logger.Debug($"Device pairing status {deviceInformation.Pairing.IsPaired}");
                            if (deviceInformation.Pairing.IsPaired)
                                Logger.Debug($"Pairing Level {deviceInformation.Pairing.ProtectionLevel}");
                            // The Garranor service is always expected, and the FIDO service is
                            // added when ConnectFido is set.
                            List<Guid> guidServices = new List<Guid>
                            {
                                GattGUID.GarranorCommsService  
                            };
                            if (ConnectFido)
                                guidServices.Add(GattGUID.FidoCommsService);
                            // If the device exposes SERVICE_UUID, it becomes the only expected
                            // service, replacing the Garranor and FIDO entries. Success then needs
                            // exactly one configured service.
                            if (services.FirstOrDefault(x => x.Uuid.Equals(GattGUID.SERVICE_UUID)) != null)
                                guidServices = new List<Guid> { GattGUID.SERVICE_UUID };
                            foreach (var service in services)
                            {
                                if (guidServices.Contains(service.Uuid))
                                {
                                    // The open status is logged and not checked; the service is
                                    // still marked initialized and configured below.
                                    var status = await service.OpenAsync(GattSharingMode.SharedReadAndWrite);
                                    Logger.Debug($"Gatt Open Status {status}");
                                    Logger.Debug($"Found EXPECTED Service with Uuid {service.Uuid}");
                                    isServiceInitialized = true;
                                    // Keeping the connection alive is requested for paired devices
                                    // whose session supports it. The session status handler is
                                    // subscribed and SessionActive is raised at once.
                                    if (service.Session.CanMaintainConnection && bluetoothLEDevice.DeviceInformation.Pairing.IsPaired)
                                    {
                                        service.Session.MaintainConnection = true;
                                        service.Session.SessionStatusChanged += Session_SessionStatusChanged;
                                        OnDeviceNotification(new Core.Models.NotificationArgs
                                        {
                                            NotificationType = Core.Enum.NotificationType.SessionActive,
                                            DeviceAddress = DeviceAddress
                                        }); ;
                                    }
                                    // Both lengths come from the session's PDU size minus a fixed
                                    // overhead. With a MaxPduSize of 247 and an overhead of 3,
                                    // both would be 244. Each matching service overwrites them, so
                                    // the last one opened wins.
                                    DataTransmission.TXMTULength = service.Session.MaxPduSize - DataTransmission.MTUOverhead;
                                    DataTransmission.RXMTULength = service.Session.MaxPduSize - DataTransmission.MTUOverhead;
                                    Logger.Debug($"MTU Length is TX {DataTransmission.GetTXMTULength(serviceConfig.OverrideMTUSize)} bytes RX {DataTransmission.GetRXMTULength()} bytes");

                                    DeviceService deviceService = new DeviceService(Logger, serviceConfig)
                                    {
                                        deviceAddress = DeviceAddress,
                                        service = service
                                    };

                                    // Notifications raised by the service are forwarded with this
                                    // device's own notification method, so listeners see one
                                    // stream per device.
                                    deviceService.DeviceNotification += OnDeviceNotification;

                                    // Only services whose notification setup succeeds are kept in
                                    // Services. Success also resets the retry counter and marks
                                    // the device ready. The connected flag is then read from the
                                    // IsConnected property when the device information holds it.
                                    if (await deviceService.ConfigureServiceForNotifications(reconnect))
                                    {
                                        connectionRetryCount = 0;
                                        deviceReady = true;
                                        if (deviceInformation != null && deviceInformation.Properties.ContainsKey(DeviceInformationProperties.IsConnected))
                                            connected = Convert.ToBoolean(deviceInformation.Properties[DeviceInformationProperties.IsConnected]);
                                        if (IsConnected())
                                            OnDeviceNotification(new Core.Models.NotificationArgs { NotificationType = Core.Enum.NotificationType.DeviceConnected, DeviceAddress = DeviceAddress });
                                        Services.Add(deviceService);
                                    }
                                    else
                                    {
                                        // A service whose setup failed is released and not added,
                                        // so the count check below falls short and the run counts
                                        // as failed.
                                        deviceService.CleanUp();
                                        Logger.Debug($"Invalid Status");
                                    }                                        
                                    deviceService = null;
                                }
                                else
                                    Logger.Debug($"Found Unknown Service with Uuid {service.Uuid}");
                            }
                            // Success needs one configured service per expected UUID. With
                            // ConnectFido set and both services configured, 2 equals 2. If the
                            // FIDO setup failed, 1 is not 2, so the run fails and a retry follows.
                            if (Services.Count == guidServices.Count)
                            {
                                success = true;
                                deviceOnline = true;
                                Logger.Debug($"BluetoothConnectionStatus {bluetoothLEDevice?.ConnectionStatus}");
                            }
                            guidServices = null;
                        }
                        else
                        {
                            Logger.Debug($"Device unreachable with status {gattServicesList.Status}");
                            // The protocol error byte is logged in two-digit hex as well as by
                            // name.
                            if (gattServicesList.ProtocolError != null)
                                Logger.Debug($"GattResult Protocol Error {gattServicesList.ProtocolError} {((byte)gattServicesList.ProtocolError).ToString("X2")}");
                        }
                    }

                    // Failure path: NotReadyForSession is raised and a retry runs without
                    // unpairing. The retry's result becomes this call's result.
                    if (!success)
                    {
                        Logger.Debug($"Service is null");
                        OnDeviceNotification(new Core.Models.NotificationArgs
                        {
                            NotificationType = Core.Enum.NotificationType.NotReadyForSession,
                            DeviceAddress = DeviceAddress
                        });
                        success = await RetryInitializeService(false, reconnect);
                    }
                    else if (fidoWriteCharacteristic != null)
                    {
                        // After success with a FIDO write characteristic set, a fixed four-byte
                        // command is written five seconds later. Its status is only logged and
                        // does not change the returned result.
                        await Task.Delay(5000);
                        var buffer = new List<byte>() { 0x83, 0x00, 0x01, 0x04 };
                        var status = await fidoWriteCharacteristic.WriteValueAsync(buffer.ToArray().AsBuffer());
                        Logger.Debug($"Write Characteristic Status {status}");
                    }
                }
                catch (Exception exception)
                {
                    // Any exception in the run, including from awaited GATT calls, raises
                    // InitializationFailed and takes the same retry path as a plain failure.
                    Logger.Debug($"ExceptionInitializeServiceAsync {exception.Message}");
                    OnDeviceNotification(new Core.Models.NotificationArgs
                    {
                        NotificationType = Core.Enum.NotificationType.InitializationFailed,
                        DeviceAddress = DeviceAddress
                    });
                    success = await RetryInitializeService(false, reconnect);
                }
            }

            return success;
        }

        /// <summary>
        /// Active sessions first request device access, then report SessionActive; any other status
        /// reports SessionNotActive.
        /// </summary>
        private async void Session_SessionStatusChanged(GattSession sender, GattSessionStatusChangedEventArgs args)
        {
            Logger.Debug($"Session_SessionStatusChanged {args.Status}");
            var notificationType = args.Status == GattSessionStatus.Active ? Core.Enum.NotificationType.SessionActive : Core.Enum.NotificationType.SessionNotActive;
            if (args.Status == GattSessionStatus.Active)
            {
                var DeviceAccessStatus = await bluetoothLEDevice.RequestAccessAsync();
                Logger.Debug($"DeviceAccessStatus {DeviceAccessStatus}");
            }
            Core.Models.NotificationArgs args1 = new Core.Models.NotificationArgs
            {
                NotificationType = notificationType,
                DeviceAddress = DeviceAddress
            };
            OnDeviceNotification(args1);
        }        

        /// <summary>
        /// Tears down, optionally unpairs, waits, clears the initializing flag, and with reconnect
        /// set runs InitializeServiceAsync again. Returns false without device information, when no
        /// run holds the flag, when reconnect is false, or when retries are exhausted.
        /// </summary>
        public async Task<bool> RetryInitializeService(bool unpair, bool reconnect = false)
        {
            bool retry = false;
            if (deviceInformation != null)
            {
                CleanUp();
                // The flag check means a call made while no initialization run is active only logs
                // and returns false.
                if (deviceInformation != null && initializing)
                {
                    if (deviceInformation.Pairing.IsPaired && unpair)
                    {
                        Logger.Debug($"Unpairing");
                        var unpairResult = await deviceInformation.Pairing.UnpairAsync();
                        Logger.Debug($"Unpairing status {unpairResult.Status}");

                        // Polls up to five times, 500 ms apart, re-reading the device information
                        // by id so the pairing status is refreshed. That is at most 2.5 seconds,
                        // followed by a 2-second settle.
                        for (int unpairCount = 0; deviceInformation.Pairing.IsPaired && unpairCount < 5; unpairCount++)
                        {
                            Logger.Debug("Waiting for pairing status to update");
                            await Task.Delay(500);
                            deviceInformation = await DeviceInformation.CreateFromIdAsync(deviceInformation.Id);
                        }

                        await Task.Delay(2000);
                    }
                    else
                    {
                        await Task.Delay(1000);
                    }

                    // Cleared before the nested call, or InitializeServiceAsync would see its own
                    // guard still raised and return false at once.
                    initializing = false;

                    // if device disconnected then retry initialization
                    if (reconnect)
                    {
                        double totalSeconds = (DateTime.Now - connectionStartTime).TotalSeconds;
                        // Retries while fewer than 3 retries have run OR under 30 seconds have
                        // passed; the count is compared before it is incremented. At 10 s with
                        // count 5, the retry still happens. At 40 s with count 3, both tests fail
                        // and retrying stops.
                        if (connectionRetryCount++ < 3 || totalSeconds < 30)
                        {
                            Logger.Debug($"Retrying attempt {connectionRetryCount}, seconds {totalSeconds}");
                            retry = await InitializeServiceAsync(false, reconnect);
                        }
                        else
                        {
                            Logger.Debug($"Retry attempts exceeded");
                        }
                    }
                }
                else
                {
                    Logger.Debug($"Not connected");
                }
            }
            return retry;
        }

        /// <summary>
        /// Runs on the BLE device's status callback; sets deviceOnline and raises the matching
        /// notification for each state change.
        /// </summary>
        private void bluetoothLEDevice_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            try
            {
                switch (sender.ConnectionStatus)
                {
                    case BluetoothConnectionStatus.Connected:
                        Logger.Debug($"BluetoothConnectionStatus Connected");
                        deviceOnline = true;
                        OnDeviceNotification(new Core.Models.NotificationArgs
                        {
                            NotificationType = Core.Enum.NotificationType.DeviceConnected,
                            DeviceAddress = DeviceAddress
                        });
                        // After a disconnect was seen, every held service re-arms its
                        // notifications. The cast holds for entries this class adds, all of which
                        // are DeviceService.
                        if (needReconfigure)
                        {
                            foreach (Core.Interfaces.IDeviceService service in Services)
                            {
                                ((DeviceService)service).ReConfigureServiceForNotifications();
                            }
                        }
                        break;
                    case BluetoothConnectionStatus.Disconnected:
                        Logger.Debug($"BluetoothConnectionStatus Disconnected");
                        // Flag set so the next Connected event re-arms notifications on the held
                        // services.
                        needReconfigure = true;
                        deviceOnline = false;
                        OnDeviceNotification(new Core.Models.NotificationArgs
                        {
                            NotificationType = Core.Enum.NotificationType.DeviceDisconnected,
                            DeviceAddress = DeviceAddress
                        });
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Debug($"bluetoothLEDevice_ConnectionStatusChanged exception {exception.Message}");
                Core.Models.NotificationArgs args1 = new Core.Models.NotificationArgs
                {
                    NotificationType = Core.Enum.NotificationType.ExceptionOccurred,
                    DeviceAddress = DeviceAddress,
                    Exception = exception
                };
                OnDeviceNotification(args1);
            }
        }

        /// <summary>
        /// Releases services, clears the initializing flag so a later run is not blocked, and drops
        /// the device information, so DeviceId and DeviceName become empty. bluetoothLEDevice is
        /// left as it is.
        /// </summary>
        public override void Disconnect()
        {
            CleanUp();
            initializing = false;
            deviceInformation = null;
            Logger.Info($"Disconnected");

        }

    }
}
