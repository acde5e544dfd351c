/*
 * Manages one Bluetooth LE GATT service on a smart-card device. It selects the expected
 * characteristics by service UUID, writes each one's client configuration descriptor, and routes
 * value-change notifications to the DeviceNotification event as received data or status. Outgoing
 * data and status are split into frames and written one at a time, each with a timeout and a
 * cancellable pause between frames. The service and characteristics list are shared state:
 * configuration fills the list, sends look up their target in it on every frame, and CleanupAsync
 * empties it and disposes the service. _gattGate serialises reconfiguration, notification handling
 * and cleanup, while each send stream has its own gate.
 */
using TransferService.Core.Interfaces;
using DorlaDex.Common.TransferService.BluetoothLE.Consts;
using DorlaDex.Common.TransferService.Core;
using DorlaDex.Common.TransferService.Core.Consts;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Interfaces;
using DorlaDex.Common.TransferService.Core.Models;
using DorlaDex.Common.Utilities;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace DorlaDex.Common.TransferService.BluetoothLE.Models
{
    /// <summary>
    /// Callers set service and deviceAddress, then call ConfigureServiceForNotifications before any
    /// send, probe or status read, because all of these look their characteristic up in
    /// characteristics.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        private ILogger Logger;
        private IServiceConfig serviceConfig;
        /// <summary>
        /// Every outcome of this class is reported through this one handler type, with
        /// NotificationType telling success, received data and the different failures apart.
        /// </summary>
        public delegate void DeviceNotificationHandler(NotificationArgs e);
        /// <summary>
        /// Raised synchronously on whichever thread reports the outcome, which includes the
        /// notification path while _gattGate is held, so a slow handler delays later notifications
        /// and cleanup.
        /// </summary>
        public event DeviceNotificationHandler? DeviceNotification;
        /// <summary>
        /// Holds only characteristics whose configuration descriptor write succeeded, so membership
        /// here means notifications or plain writes were set up. ConfigureServiceForNotifications
        /// appends without taking _gattGate, while reconfiguration and cleanup change it under the
        /// gate.
        /// </summary>
        public List<GattCharacteristic> characteristics = [];

        // Create the semaphore.
        private readonly SemaphoreSlim _gattGate = new(1, 1);

        // Separate gates so a status exchange never queues behind a data send.
        private readonly SemaphoreSlim sendDataGate = new(1, 1);
        /// <summary>
        /// Both send gates are created with a count of 1, so at most one data send and one status
        /// send run at once, and a caller waits while the previous send on the same stream
        /// finishes.
        /// </summary>
        private readonly SemaphoreSlim sendStatusGate = new(1, 1);

        // Errors that mean the WinRT objects behind this service have been closed. Once that has
        // happened every later call on them throws the same error, so the device is treated as
        // gone for the rest of the session.
        private int invalidated;

        public DeviceService(ILogger Logger, IServiceConfig serviceConfig)
        {
            this.Logger = Logger;
            this.serviceConfig = serviceConfig;
        }

        /// <summary>
        /// Whether the session this service is bound to has been shut down underneath it. Once
        /// true the device will not come back on this session and no further GATT calls will be
        /// made.
        /// </summary>
        public bool Invalidated => Volatile.Read(ref invalidated) != 0;

        /// <summary>
        /// Picks the write target for outgoing data by service: DataCharacteristicTX by default,
        /// FidoWriteCharacteristic on the FIDO service, and RX_CHAR_UUID on the SERVICE_UUID
        /// service. It is worked out again on every read, so once CleanupAsync empties
        /// characteristics it returns null and a running send loop stops at its next check.
        /// </summary>
        private GattCharacteristic? deviceGattDataCharacteristicTX
        {
            get
            {
                GattCharacteristic? deviceGattDataCharacteristicTX =
                    characteristics.FirstOrDefault(x => x.Uuid.Equals(GattGUID.DataCharacteristicTX));

                if (service is not null)
                {
                    if (service.Uuid.Equals(GattGUID.FidoCommsService))
                    {
                        deviceGattDataCharacteristicTX =
                            characteristics.FirstOrDefault(x => x.Uuid.Equals(GattGUID.FidoWriteCharacteristic));
                    }
                }

                if (service is not null)
                {
                    if (service.Uuid.Equals(GattGUID.SERVICE_UUID))
                    {
                        deviceGattDataCharacteristicTX =
                           characteristics.FirstOrDefault(x => x.Uuid.Equals(GattGUID.RX_CHAR_UUID));
                    }
                }

                return deviceGattDataCharacteristicTX;
            }
        }

        /// <summary>
        /// Looked up by StatusCharacteristicTX alone whatever the service, so it is null on the
        /// FIDO and SERVICE_UUID services, and a status send there reports not connected.
        /// </summary>
        private GattCharacteristic? deviceGattStatusCharacteristicTX => characteristics.FirstOrDefault(x => x.Uuid.Equals(GattGUID.StatusCharacteristicTX));

        /// <summary>
        /// How long to wait for the card to answer each request.
        /// </summary>
        private const int SessionProbeTimeoutMs = 5000;

        /// <summary>
        /// Reads the characteristics of this service, enables notifications where they are
        /// expected and keeps the characteristics that were configured.
        /// </summary>
        public async Task<bool> ConfigureServiceForNotifications(bool reconnect = false)
        {
            // Stays false unless every expected characteristic is configured; exceptions also
            // leave it false.
            var configuredSuccessfully = false;

            try
            {
                Logger.Debug("ConfigureServiceForNotifications");
                // A reconnect reads the characteristics from the system's cached GATT database,
                // while a first connection asks the device over the air so any change in its
                // attribute table is picked up.
                var cacheMode = reconnect ? BluetoothCacheMode.Cached : BluetoothCacheMode.Uncached;
                Logger.Debug($"GetCharacteristicsAsync {cacheMode}");

                // service must already be set; if it is null the call throws and the catch below
                // reports a configuration failure.
                var characteristicsResult = await service.GetCharacteristicsAsync(cacheMode);

                Logger.Debug($"Service {Convert.ToString(service.Uuid)} has {characteristicsResult.Characteristics.Count} characteristics");

                // The default set is for the smart-card data service. The checks below replace it
                // wholesale for the FIDO service and the SERVICE_UUID service, so the success
                // count at the end is compared against the set for this service only.
                var listExpectedCharacteristics = new List<Guid>
                {
                    GattGUID.DataCharacteristicTX,
                    GattGUID.StatusCharacteristicTX,
                    GattGUID.DataCharacteristicRX,
                    GattGUID.StatusCharacteristicRX,
                };

                if (service.Uuid.Equals(GattGUID.FidoCommsService))
                {
                    listExpectedCharacteristics = new List<Guid>
                    {
                        GattGUID.FidoWriteCharacteristic,
                        GattGUID.FidoNotifyCharacteristic,
                        GattGUID.FidoReadCharacteristic,
                        GattGUID.FidoReadWriteCharacteristic,
                    };
                }

                if (service.Uuid.Equals(GattGUID.SERVICE_UUID))
                {
                    listExpectedCharacteristics = new List<Guid>
                    {
                        GattGUID.TX_CHAR_UUID,
                        GattGUID.RX_CHAR_UUID,
                    };
                }

                // Only this subset gets its descriptor set to Notify. The other expected
                // characteristics have it written as None but are still kept in characteristics so
                // they can be written to.
                var listNotifyCharacteristics = new List<Guid>
                {
                    GattGUID.DataCharacteristicRX,
                    GattGUID.StatusCharacteristicRX,
                };

                if (service.Uuid.Equals(GattGUID.FidoCommsService))
                {
                    listNotifyCharacteristics = new List<Guid>
                    {
                        GattGUID.FidoNotifyCharacteristic,
                    };
                }

                if (service.Uuid.Equals(GattGUID.SERVICE_UUID))
                {
                    listNotifyCharacteristics = new List<Guid>
                    {
                        GattGUID.TX_CHAR_UUID,
                    };
                }

                // characteristics is appended to and not cleared here, so it must be empty on
                // entry for the count check at the end to mean that all expected characteristics
                // were found.
                foreach (var characteristic in characteristicsResult.Characteristics)
                {
                    Logger.Debug($"Characteristic {Convert.ToString(characteristic.Uuid)} properties: {characteristic.CharacteristicProperties}");

                    if (listExpectedCharacteristics.Contains(characteristic.Uuid))
                    {
                        // ConfigureCharacteristic subscribes CharacteristicValueChanged on success
                        // whichever value it writes, so characteristics set to None are subscribed
                        // as well.
                        var notify = listNotifyCharacteristics.Contains(characteristic.Uuid);
                        if (await ConfigureCharacteristic(characteristic, notify))
                        {
                            characteristics.Add(characteristic);
                        }
                    }
                }

                // For example, on the FIDO service four UUIDs are expected; if only three
                // configure, the result is false even though those three stay in characteristics
                // and can still be used.
                if (characteristics.Count == listExpectedCharacteristics.Count)
                {
                    configuredSuccessfully = true;
                }
            }
            catch (Exception ExceptionWriteClientCharacteristicConfigurationDescriptorAsync)
            {
                Logger.Error(ExceptionWriteClientCharacteristicConfigurationDescriptorAsync.Message ?? "");

                // A closed-session error is reported once as SessionInvalidated by
                // NoteIfInvalidated, and the general configuration failure event is then left out.
                if (!NoteIfInvalidated(ExceptionWriteClientCharacteristicConfigurationDescriptorAsync))
                {
                    OnDeviceNotification(new NotificationArgs()
                    {
                        NotificationType = NotificationType.ConfigureServiceForNotificationsFailure,
                        DeviceAddress = DeviceAddress,
                        Exception = ExceptionWriteClientCharacteristicConfigurationDescriptorAsync
                    });
                }
                configuredSuccessfully = false;
            }
            return configuredSuccessfully;
        }

        /// <summary>
        /// Confirms the card behind this service is actually answering on the session this
        /// service is bound to.
        ///
        /// Following an application exit the firmware can still own the dongle's ports under the
        /// dead app's session (AN0005-1), so the advertisement seen when scanning is not proof the
        /// card is reachable. Reading the card's own configuration descriptor uncached goes over
        /// the air, so a reply means the card is on this session.
        /// </summary>
        /// <returns>
        /// True if the card answered, or if there was no characteristic or descriptor to probe
        /// with; false if it did not answer, answered with an error, or took too long to answer.
        /// </returns>
        public async Task<bool> ProbeSessionAsync()
        {
            // Only StatusCharacteristicRX is probed. Services without it, such as the FIDO and
            // SERVICE_UUID services, return true at once and so count as reachable.
            var probeCharacteristic = characteristics.FirstOrDefault(x => x.Uuid.Equals(GattGUID.StatusCharacteristicRX));

            if (probeCharacteristic is null)
            {
                Logger.Debug($"No characteristic on {deviceAddress:X12} to probe the session with");
                return true;
            }

            GattDescriptor? descriptor = null;

            try
            {
                // The descriptor itself is looked up from the cache so finding it does not depend
                // on the link; only the read below has to go over the air.
                var descriptorsResult = await probeCharacteristic.GetDescriptorsForUuidAsync(
                    GattDescriptorUuids.ClientCharacteristicConfiguration, BluetoothCacheMode.Cached);
                if (descriptorsResult != null && descriptorsResult.Status == GattCommunicationStatus.Success)
                {
                    descriptor = descriptorsResult.Descriptors.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logger.Debug($"Could not enumerate the descriptor on {deviceAddress:X12} to probe the session with - {ex.Message}");
            }

            if (descriptor is null)
            {
                Logger.Debug($"No configuration descriptor on {deviceAddress:X12} to probe the session with");
                return true;
            }

            // Taken before the read starts so the logged time covers the full round trip,
            // including a failed one.
            var started = DateTime.UtcNow;

            try
            {
                var read = descriptor.ReadValueAsync(BluetoothCacheMode.Uncached).AsTask();
                // Races the uncached read against a 5000 ms delay. On timeout the read task is
                // left running and the probe returns false straight away.
                var completed = await Task.WhenAny(read, Task.Delay(SessionProbeTimeoutMs));

                if (completed != read)
                {
                    Logger.Error($"Session probe on {deviceAddress:X12} did not answer within {SessionProbeTimeoutMs}ms - the card is not on this session");
                    return false;
                }

                // The read has already finished here, so this does not wait; a read that faulted
                // rethrows, and the outer catch turns that into false.
                var result = await read;

                var elapsedMs = (DateTime.UtcNow - started).TotalMilliseconds;

                if (result.Status != GattCommunicationStatus.Success)
                {
                    Logger.Error($"Session probe on {deviceAddress:X12} answered {result.Status} after {elapsedMs:F0}ms - the card is not on this session");
                    return false;
                }

                byte[] innerData;

                // A failure to decode the value only affects the log line; the card answered with
                // Success, so the probe still returns true.
                try
                {
                    innerData = new byte[result.Value.Length];
                    DataReader.FromBuffer(result.Value).ReadBytes(innerData);
                }
                catch (Exception ex)
                {
                    innerData = [];
                    Logger.Debug($"Session probe on {deviceAddress:X12} could not read back the value it was answered with - {ex.Message}");
                }

                Logger.Info($"Session probe on {deviceAddress:X12} answered in {elapsedMs:F0}ms with {innerData.Length} bytes {Utils.ByteArrayToString(innerData)}");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Session probe on {deviceAddress:X12} threw after {(DateTime.UtcNow - started).TotalMilliseconds:F0}ms - {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Reads this service's status register uncached.
        /// </summary>
        /// <returns>
        /// The status bytes, or null if the characteristic cannot be read or did not answer in
        /// <see cref="SessionProbeTimeoutMs"/>.
        /// </returns>
        public async Task<byte[]?> ReadStatusRegisterAsync()
        {
            // Same source as the probe, but a missing characteristic returns null here rather than
            // true, so callers can tell "no register" from a byte array.
            var statusCharacteristic = characteristics?.FirstOrDefault(x => x.Uuid.Equals(GattGUID.StatusCharacteristicRX));

            if (statusCharacteristic is null)
            {
                return null;
            }

            // Checked before reading so a characteristic that does not allow reads gives null
            // without a GATT request.
            if (!statusCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Read))
            {
                Logger.Debug($"Status register on {deviceAddress:X12} is not readable");
                return null;
            }

            try
            {
                // Uncached so the value comes from the device and not from the system cache; the
                // 5000 ms race below works the same way as in ProbeSessionAsync.
                var read = statusCharacteristic.ReadValueAsync(BluetoothCacheMode.Uncached).AsTask();
                var completed = await Task.WhenAny(read, Task.Delay(SessionProbeTimeoutMs));

                if (completed != read)
                {
                    Logger.Info($"Status register on {deviceAddress:X12} did not answer within {SessionProbeTimeoutMs}ms");
                    return null;
                }

                var result = await read;

                if (result.Status != GattCommunicationStatus.Success)
                {
                    Logger.Info($"Status register on {deviceAddress:X12} answered {result.Status}");
                    return null;
                }

                var innerData = new byte[result.Value.Length];
                DataReader.FromBuffer(result.Value).ReadBytes(innerData);
                return innerData;
            }
            catch (Exception e)
            {
                Logger.Debug($"ReadStatusRegisterAsync on {deviceAddress:X12} {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// False whenever no service is bound, including after CleanupAsync has cleared it, so the
        /// FIDO write-with-response choice in TaskSendData falls back to write-without-response.
        /// </summary>
        public bool ServiceUuidMatch(Guid serviceUuid)
        {
            if (service is not null)
            {
                return service.Uuid.Equals(serviceUuid);
            }
            return false;
        }

        /// <summary>
        /// Represents the configuration aspect of this application.
        /// </summary>
        public async Task<bool> ReConfigureServiceForNotifications()
        {
            // Stays false unless every kept characteristic is written again and the kept count
            // matches the expected count.
            var configuredSuccessfully = false;

            // Once the session is invalidated, every later GATT call throws the same error, so
            // this returns false without touching the device.
            if (Invalidated)
            {
                return false;
            }

            // Holding _gattGate keeps notification handling and CleanupAsync out while descriptors
            // are rewritten; a notification that arrives meanwhile waits for the gate.
            await _gattGate.WaitAsync();
            try
            {
                Logger.Debug("ReConfigureServiceForNotifications");
                var listExpectedCharacteristics = new List<Guid>
                {
                    GattGUID.DataCharacteristicTX,
                    GattGUID.StatusCharacteristicTX,
                    GattGUID.DataCharacteristicRX,
                    GattGUID.StatusCharacteristicRX,
                };

                if (service.Uuid.Equals(GattGUID.FidoCommsService))
                {
                    listExpectedCharacteristics = new List<Guid>
                    {
                        GattGUID.FidoWriteCharacteristic,
                        GattGUID.FidoNotifyCharacteristic,
                        GattGUID.FidoReadCharacteristic,
                        GattGUID.FidoReadWriteCharacteristic,
                    };
                }

                if (service.Uuid.Equals(GattGUID.SERVICE_UUID))
                {
                    listExpectedCharacteristics = new List<Guid>
                    {
                        GattGUID.TX_CHAR_UUID,
                        GattGUID.RX_CHAR_UUID,
                    };
                }

                var listNotifyCharacteristics = new List<Guid>
                {
                    GattGUID.DataCharacteristicRX,
                    GattGUID.StatusCharacteristicRX,
                };

                if (service.Uuid.Equals(GattGUID.FidoCommsService))
                {
                    listNotifyCharacteristics = new List<Guid>
                    {
                        GattGUID.FidoNotifyCharacteristic,
                    };
                }

                if (service.Uuid.Equals(GattGUID.SERVICE_UUID))
                {
                    listNotifyCharacteristics = new List<Guid>
                    {
                        GattGUID.TX_CHAR_UUID,
                    };
                }

                var allCharacteristicsConfigured = true;
                // Walks the characteristics kept by the first configuration rather than asking the
                // service again, so one that failed then is not retried here and the count check
                // below fails.
                foreach (var characteristic in characteristics)
                {

                    Logger.Debug($"Characteristic {Convert.ToString(characteristic.Uuid)} properties: {characteristic.CharacteristicProperties}");


                    if (listExpectedCharacteristics.Contains(characteristic.Uuid))
                    {

                        var notify = listNotifyCharacteristics.Contains(characteristic.Uuid);
                        var characteristicConfigured = await ConfigureCharacteristic(characteristic, notify);
                        if (!characteristicConfigured)
                        {
                            allCharacteristicsConfigured = false;
                        }
                    }
                }
                // Both conditions are needed: a rewrite can fail on a kept characteristic, and
                // characteristics can be short from the first configuration even when every
                // rewrite succeeds.
                if (allCharacteristicsConfigured && characteristics.Count == listExpectedCharacteristics.Count)
                {
                    configuredSuccessfully = true;
                }
            }
            catch (Exception ExceptionWriteClientCharacteristicConfigurationDescriptorAsync)
            {
                Logger.Error(ExceptionWriteClientCharacteristicConfigurationDescriptorAsync.Message ?? "");

                if (!NoteIfInvalidated(ExceptionWriteClientCharacteristicConfigurationDescriptorAsync))
                {
                    OnDeviceNotification(new NotificationArgs()
                    {
                        NotificationType = NotificationType.ConfigureServiceForNotificationsFailure,
                        DeviceAddress = DeviceAddress,
                        Exception = ExceptionWriteClientCharacteristicConfigurationDescriptorAsync
                    });
                }
                configuredSuccessfully = false;
            }
            finally
            {
                _gattGate.Release();
            }
            return configuredSuccessfully;
        }

        /// <summary>
        /// Writes the client configuration descriptor with up to three tries and subscribes
        /// CharacteristicValueChanged only on success; on failure it raises
        /// ConfigureCharacteristicFailure and returns false.
        /// </summary>
        private async Task<bool> ConfigureCharacteristic(GattCharacteristic gattCharacteristic, bool notify)
        {
            var characteristicConfigured = false;
            if (gattCharacteristic is not null)
            {
                // Setting Plain before the descriptor write means the writes below and later reads
                // and writes on this characteristic ask for no encryption or authentication.
                gattCharacteristic.ProtectionLevel = GattProtectionLevel.Plain;
                // Starts as Unreachable so that, if no write ever completes with Success, the
                // failure branch below is taken.
                var writeGattCharacteristicConfigurationStatus = GattCommunicationStatus.Unreachable;
                var value = GattClientCharacteristicConfigurationDescriptorValue.None;
                if (notify)
                    value = GattClientCharacteristicConfigurationDescriptorValue.Notify;

                // Up to three writes with a 250 ms pause after each failed one except the last, so
                // a characteristic that never accepts the write costs two pauses, 500 ms, plus
                // three write round trips.
                const int maxTries = 3;
                var attempt = 1;
                while (attempt <= maxTries)
                {
                    writeGattCharacteristicConfigurationStatus =
                        await gattCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(value);

                    Logger.Debug($"Write Characteristic Configuration {gattCharacteristic.Uuid} try {attempt} of {maxTries} status: {writeGattCharacteristicConfigurationStatus}");

                    if (writeGattCharacteristicConfigurationStatus == GattCommunicationStatus.Success)
                        break;

                    if (attempt < maxTries)
                        await Task.Delay(250);
                    attempt++;
                }

                if (writeGattCharacteristicConfigurationStatus == GattCommunicationStatus.Success)
                {
                    // Removing before adding means reconfiguration does not stack a second handler
                    // on the same characteristic, so each notification is delivered once.
                    gattCharacteristic.ValueChanged -= CharacteristicValueChanged;
                    gattCharacteristic.ValueChanged += CharacteristicValueChanged;
                    characteristicConfigured = true;
                }
                else
                {
                    // Unsubscribing on failure stops a characteristic whose descriptor could not
                    // be set from still delivering values through an earlier subscription.
                    gattCharacteristic.ValueChanged -= CharacteristicValueChanged;
                    Logger.Error($"Notifications could not be enabled on {gattCharacteristic.Uuid} after {maxTries} tries: {writeGattCharacteristicConfigurationStatus}");
                    NotificationArgs EventArgsError = new()
                    {
                        NotificationType = NotificationType.ConfigureCharacteristicFailure,
                        DeviceAddress = DeviceAddress,
                        Text = $"Unable to enable notifications on {gattCharacteristic.Uuid}"
                    };
                    OnDeviceNotification(EventArgsError);
                }
            }
            else
            {
                // The gattCharacteristic parameter is declared non-nullable, so this branch is for
                // null reaching it through callers that ignore nullability.
                NotificationArgs EventArgsError = new()
                {
                    NotificationType = NotificationType.ConfigureCharacteristicFailure,
                    DeviceAddress = DeviceAddress,
                    Text = "Device Gatt Command Characteristic Missing"
                };
                OnDeviceNotification(EventArgsError);
            }
            return characteristicConfigured;
        }

        /// <summary>
        /// Runs on the WinRT callback thread. It copies the buffer into a managed array first so
        /// the data is kept whatever happens to the WinRT buffer later.
        /// </summary>
        private void CharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            byte[] data;
            try
            {
                data = new byte[args.CharacteristicValue.Length];
                DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(data);
            }
            catch (Exception e)
            {
                // A value that cannot be read is logged and dropped; no event is raised for it.
                Logger.Error($"CharacteristicValueChanged unable to read value for {sender.Uuid}: {e.Message}");
                return;
            }

            // The returned task is not awaited, so this callback returns before the notification
            // is routed, and routing waits its turn on _gattGate.
            OnCharacteristicValueChanged(sender, data);
        }

        /// <summary>
        /// Called when Characteristic value changed.
        /// </summary>
        private async Task OnCharacteristicValueChanged(GattCharacteristic sender, byte[] data)
        {
            // The gate makes notifications route one at a time and keeps them from running
            // alongside reconfiguration or CleanupAsync.
            await _gattGate.WaitAsync();
            try
            {
                // In echo mode the received bytes are queued as an outgoing data send before the
                // event is raised. SendData takes its own gate, not _gattGate, so this does not
                // block on itself.
                if (Utils.EchoReceivedMessages)
                {
                    SendData(data);
                }
                // Routing is by the sending characteristic's UUID. DataCharacteristicRX and
                // TX_CHAR_UUID both become DataReceived, StatusCharacteristicRX becomes
                // StatusReceived, FIDO notifications are only logged, and any other UUID is
                // ignored.
                if (sender.Uuid.Equals(GattGUID.DataCharacteristicRX))
                {
                    OnDeviceNotification(new NotificationArgs()
                    {
                        NotificationType = NotificationType.DataReceived,
                        DeviceAddress = DeviceAddress,
                        Data = data
                    });
                }
                else if (sender.Uuid.Equals(GattGUID.StatusCharacteristicRX))
                {
                    OnDeviceNotification(new NotificationArgs()
                    {
                        NotificationType = NotificationType.StatusReceived,
                        DeviceAddress = DeviceAddress,
                        Data = data
                    });
                }
                else if (sender.Uuid.Equals(GattGUID.TX_CHAR_UUID))
                {
                    OnDeviceNotification(new NotificationArgs()
                    {
                        NotificationType = NotificationType.DataReceived,
                        DeviceAddress = DeviceAddress,
                        Data = data
                    });
                }
                else if (sender.Uuid.Equals(GattGUID.FidoNotifyCharacteristic))
                {
                    Logger.Debug($"FIDO CharacteristicValueChanged - RawData Length {data.Length} {Utils.ByteArrayToString(data)}");
                }
            }
            finally
            {
                _gattGate.Release();
            }
        }

        /// <summary>
        /// Represents to summon information from SmartCard that waiting to be handled.
        /// </summary>
        public async Task SendData(IReadOnlyCollection<byte> readOnlyBuffer)
        {
            // The buffer is copied before waiting on the gate, so the bytes sent are those the
            // collection held when the call was made.
            var buffer = readOnlyBuffer.ToArray();
            // Serialises data sends only; a status send goes through sendStatusGate and can be
            // writing at the same time.
            await sendDataGate.WaitAsync();
            try
            {
                // External code can cancel the in-flight send and await it directly.
                var sendCancellationTokenSource = new CancellationTokenSource();
                // Published so CancelSendDataAsync can cancel this send; the field only ever holds
                // the source of the send that currently holds the gate.
                ctsSendCommandTask = sendCancellationTokenSource;

                // The counter is shared with SendStatus, so CommandInProgress is true while either
                // stream is writing.
                Interlocked.Increment(ref sendsInProgress);
                try
                {
                    var task = TaskSendData(buffer, sendCancellationTokenSource.Token);
                    // Published so CancelSendDataAsync can wait for the send loop itself after it
                    // asks for cancellation.
                    sendCommandTask = task;
                    await task;
                }
                finally
                {
                    // The fields are cleared before the source is disposed, but
                    // CancelSendDataAsync may have copied it already, which is why CancelSend
                    // tolerates ObjectDisposedException.
                    Interlocked.Decrement(ref sendsInProgress);
                    sendCommandTask = null;
                    ctsSendCommandTask = null;
                    sendCancellationTokenSource.Dispose();
                }
            }
            finally
            {
                sendDataGate.Release();
            }
        }

        /// <summary>
        /// Writes one timing line per send. perFrame is the total time divided by frames, so three
        /// frames in 90 ms log perFrame=30.0ms.
        /// </summary>
        private void LogWriteTiming(string stream, int frames, int bytes, int failedFrames, bool aborted, DateTime startedUtc)
        {
            // Nothing is logged when no frame completed, for example an empty buffer or a first
            // write that timed out, which also keeps the division below away from zero.
            if (frames <= 0)
            {
                return;
            }

            var elapsedMs = (DateTime.UtcNow - startedUtc).TotalMilliseconds;
            Logger.Info($"TIMING ble-write {elapsedMs:F0}ms device={deviceAddress:X12} stream={stream} frames={frames} bytes={bytes} perFrame={elapsedMs / frames:F1}ms failed={failedFrames} aborted={aborted}");
        }

        private async Task TaskSendData(byte[] buffer, CancellationToken cancellationToken)
        {
            // Starts as Unreachable and afterwards holds the status of the last write that
            // completed; that value alone picks the outcome event after the loop.
            var deviceGattCommandCharacteristicStatus = GattCommunicationStatus.Unreachable;
            // Without a data characteristic nothing is written and no timing is logged; only
            // SendDataDeviceNotConnected is raised.
            if (deviceGattDataCharacteristicTX == null)
            {
                Logger.Debug("UnableToSendData to deviceGattDataCharacteristicTX: DeviceNotConnected");
                OnDeviceNotification(new NotificationArgs()
                {
                    NotificationType = NotificationType.SendDataDeviceNotConnected,
                    DeviceAddress = DeviceAddress,
                    Text = "UnableToSendData: DeviceNotConnected"
                });
            }
            else
            {
                // Counters for the timing log. bytesSent also moves the frame window forward
                // through buffer.
                var bytesSent = 0;
                var framesSent = 0;
                var framesFailed = 0;
                var sendAborted = false;
                var sendStartedUtc = DateTime.UtcNow;
                try
                {
                    // The characteristic is looked up again on every pass, so cleanup during a
                    // send ends the loop. An empty buffer skips the loop, leaves the status
                    // Unreachable and so reports SendDataDeviceNotConnected.
                    while (bytesSent < buffer.Length && deviceGattDataCharacteristicTX is { } dataCharacteristicTX)
                    {
                        // Each frame is the next slice of at most the transmit MTU length. For
                        // example, 50 bytes with a frame length of 20 go out as frames of 20, 20
                        // and 10 bytes, with a pause after the first two.
                        var internalBuffer = buffer.Skip(bytesSent).Take(DataTransmission.GetTXMTULength(serviceConfig.OverrideMTUSize)).ToArray();

                        // The FIDO service is written with response, so its write finishes only
                        // after the device acknowledges it; every other service uses
                        // write-without-response.
                        var writeOption = ServiceUuidMatch(GattGUID.FidoCommsService) ? GattWriteOption.WriteWithResponse : GattWriteOption.WriteWithoutResponse;
                        var deviceCommandTask = dataCharacteristicTX.WriteValueAsync(
                            CryptographicBuffer.CreateFromByteArray(internalBuffer), writeOption).AsTask();

                        // Each frame gets its own 5000 ms limit, so a send of n frames can take up
                        // to n times 5000 ms plus the pauses.
                        var timeoutTask = Task.Delay(SessionProbeTimeoutMs);
                        var completed = await Task.WhenAny(deviceCommandTask, timeoutTask);

                        // On timeout the write task is left running and this frame is not counted
                        // in bytesSent or framesSent.
                        if (completed == timeoutTask)
                        {
                            // The card never acknowledged this write, so the rest of the send is
                            // abandoned.
                            Logger.Debug("TIMEOUT WRITING TO deviceGattDataCharacteristicTX");
                            sendAborted = true;
                            break;
                        }

                        // Only the write can have won the race here. Reading Result on a faulted
                        // write throws an AggregateException, which the general catch handles, and
                        // IsObjectDisposed looks inside it.
                        if (deviceCommandTask.IsCompleted)
                        {
                            deviceGattCommandCharacteristicStatus = deviceCommandTask.Result;
                        }

                        // A frame is counted as sent even when its status is not Success, and the
                        // loop goes on to the next frame, so one failed write does not stop the
                        // send.
                        bytesSent += internalBuffer.Length;
                        framesSent++;

                        if (deviceGattCommandCharacteristicStatus != GattCommunicationStatus.Success)
                        {
                            framesFailed++;
                            Logger.Debug($"deviceGattDataCharacteristicTX CharacteristicStatus: {deviceGattCommandCharacteristicStatus}");
                        }

                        // Leaving here after the last frame skips the pause, so a single-frame
                        // send never waits for SendDelay.
                        if (bytesSent >= buffer.Length)
                        {
                            break;
                        }

                        // Sleep out the pause, but wake the moment the send is cancelled -
                        // otherwise an aborted send sits out its remaining delays while the
                        // caller waits on it.
                        if (WaitHandle.WaitAny([cancellationToken.WaitHandle], DataTransmission.SendDelay) == 0)
                        {
                            // The pause ended because the token was signalled, so the send stops
                            // before the next frame and is logged as aborted.
                            sendAborted = true;
                            break;
                        }
                    }

                    // Logged before the outcome event so the timing line comes first, whatever the
                    // outcome.
                    LogWriteTiming("data", framesSent, bytesSent, framesFailed, sendAborted, sendStartedUtc);

                    // Decided by the last completed write and whether every frame went out. If
                    // frames 1 and 2 succeed and frame 3 times out, or the send is cancelled or
                    // cleaned up before the last frame, SendDataDeviceNotConnected is raised, as it
                    // is when the first write times out or an empty buffer was passed.
                    if (deviceGattCommandCharacteristicStatus == GattCommunicationStatus.Success && bytesSent >= buffer.Length)
                    {
                        OnDeviceNotification(new NotificationArgs()
                        {
                            NotificationType = NotificationType.DataSent,
                            DeviceAddress = DeviceAddress
                        });
                    }
                    else
                    {
                        OnDeviceNotification(new NotificationArgs()
                        {
                            NotificationType = NotificationType.SendDataDeviceNotConnected,
                            DeviceAddress = DeviceAddress
                        });
                        Logger.Debug("deviceGattDataCharacteristicTX ExceptionTaskSendData");
                    }
                }
                catch (OperationCanceledException ExceptionOperationCanceledExceptionTaskSendData)
                {
                    Logger.Debug("deviceGattDataCharacteristicTX ExceptionOperationCanceledExceptionTaskSendData " + ExceptionOperationCanceledExceptionTaskSendData.Message);
                    OnDeviceNotification(new NotificationArgs()
                    {
                        NotificationType = NotificationType.SendDataDeviceNotConnected,
                        DeviceAddress = DeviceAddress,
                        Exception = ExceptionOperationCanceledExceptionTaskSendData
                    });
                }
                catch (Exception ExceptionTaskSendData)
                {
                    Logger.Debug("deviceGattDataCharacteristicTX ExceptionTaskSendData " + ExceptionTaskSendData.Message);
                    // Run before the failure event so that, on a closed session,
                    // SessionInvalidated is raised first and the Invalidated flag is already set
                    // when handlers see UnknownFailure.
                    NoteIfInvalidated(ExceptionTaskSendData);
                    OnDeviceNotification(new NotificationArgs()
                    {
                        NotificationType = NotificationType.UnknownFailure,
                        DeviceAddress = deviceAddress,
                        Exception = ExceptionTaskSendData
                    });
                }
            }
        }

        /// <summary>
        /// Represents to summon status information from SmartCard that waiting to be handled.
        /// </summary>
        /// <param name="readOnlyBuffer"></param>
        public async Task SendStatus(IReadOnlyCollection<byte> readOnlyBuffer)
        {
            // Mirrors SendData with its own copy, gate, cancellation source and task slot, so
            // status and data sends can be cancelled and awaited separately.
            var buffer = readOnlyBuffer.ToArray();
            await sendStatusGate.WaitAsync();
            try
            {
                var sendCancellationTokenSource = new CancellationTokenSource();
                ctsSendStatusTask = sendCancellationTokenSource;

                // Shares sendsInProgress with SendData, so the count can reach 2 while both
                // streams are writing.
                Interlocked.Increment(ref sendsInProgress);
                try
                {
                    var task = TaskSendStatus(buffer, sendCancellationTokenSource.Token);
                    sendStatusTask = task;
                    await task;
                }
                finally
                {
                    Interlocked.Decrement(ref sendsInProgress);
                    sendStatusTask = null;
                    ctsSendStatusTask = null;
                    sendCancellationTokenSource.Dispose();
                }
            }
            finally
            {
                sendStatusGate.Release();
            }
        }

        /// <summary>
        /// Same framing, per-frame 5000 ms timeout and cancellable pause as TaskSendData, aimed at
        /// the status characteristic and reporting StatusSent or the status failure types.
        /// </summary>
        private async Task TaskSendStatus(byte[] buffer, CancellationToken cancellationToken)
        {
            var packetStatus = new PacketStatus(DeviceAddress, buffer);
            var deviceGattCommandCharacteristicStatus = GattCommunicationStatus.Unreachable;
            // On services without a StatusCharacteristicTX this is always null, so every status
            // send there reports SendStatusDeviceNotConnected.
            if (deviceGattStatusCharacteristicTX == null)
            {
                Logger.Debug("UnableToSendStatus to deviceGattStatusCharacteristicTX: DeviceNotConnected");
                OnDeviceNotification(new NotificationArgs()
                {
                    NotificationType = NotificationType.SendStatusDeviceNotConnected,
                    DeviceAddress = DeviceAddress,
                    Text = "UnableToSendStatus: DeviceNotConnected"
                });
            }
            else
            {
                var bytesSent = 0;
                var framesSent = 0;
                var framesFailed = 0;
                var sendAborted = false;
                var sendStartedUtc = DateTime.UtcNow;
                try
                {
                    // Looked up again each pass, so CleanupAsync ending the list stops the loop at
                    // its next check.
                    while (bytesSent < buffer.Length && deviceGattStatusCharacteristicTX is { } statusCharacteristicTX)
                    {
                        // Framed with the same MTU length as data, so a 50-byte status with a
                        // 20-byte frame length also goes out as 20, 20 and 10 bytes.
                        var internalBuffer = buffer.Skip(bytesSent).Take(DataTransmission.GetTXMTULength(serviceConfig.OverrideMTUSize)).ToArray();


                        // Status frames are always written without response, whatever the service.
                        var deviceStatusTask = statusCharacteristicTX.WriteValueAsync(
                            CryptographicBuffer.CreateFromByteArray(internalBuffer), GattWriteOption.WriteWithoutResponse).AsTask();

                        var timeoutTask = Task.Delay(SessionProbeTimeoutMs);
                        var completed = await Task.WhenAny(deviceStatusTask, timeoutTask);

                        // A timed-out frame is left running and is not counted, and the rest of
                        // the status is abandoned.
                        if (completed == timeoutTask)
                        {
                            Logger.Debug("TIMEOUT WRITING TO deviceGattStatusCharacteristicTX");
                            sendAborted = true;
                            break;
                        }

                        // Only the write can have won here; a faulted write throws from Result
                        // into the general catch.
                        if (deviceStatusTask.IsCompleted)
                        {
                            deviceGattCommandCharacteristicStatus = deviceStatusTask.Result;
                        }

                        // Counted as sent even on a failed status, and the loop goes on, as in
                        // TaskSendData.
                        bytesSent += internalBuffer.Length;
                        framesSent++;

                        if (deviceGattCommandCharacteristicStatus != GattCommunicationStatus.Success)
                        {
                            framesFailed++;
                            Logger.Debug($"deviceGattStatusCharacteristicTX CharacteristicStatus: {deviceGattCommandCharacteristicStatus}");
                        }

                        // No pause after the last frame.
                        if (bytesSent >= buffer.Length)
                        {
                            break;
                        }

                        // Sleep out the pause, but wake the moment the send is cancelled - otherwise
                        // an aborted send sits out its remaining delays while the caller waits on it.
                        if (WaitHandle.WaitAny([cancellationToken.WaitHandle], DataTransmission.SendDelay) == 0)
                        {
                            // The token fired during the pause, so the remaining frames are
                            // dropped and the send is logged as aborted.
                            sendAborted = true;
                            break;
                        }
                    }

                    LogWriteTiming("status", framesSent, bytesSent, framesFailed, sendAborted, sendStartedUtc);


                    // As for data, the last completed write decides once every frame went out;
                    // earlier failed frames do not stop StatusSent if the final one succeeded.
                    if (deviceGattCommandCharacteristicStatus == GattCommunicationStatus.Success && bytesSent >= buffer.Length)
                    {
                        OnDeviceNotification(new NotificationArgs()
                        {
                            NotificationType = NotificationType.StatusSent,
                            DeviceAddress = DeviceAddress
                        });
                    }
                    else
                    {
                        OnDeviceNotification(new NotificationArgs()
                        {
                            NotificationType = NotificationType.SendStatusDeviceNotConnected,
                            DeviceAddress = DeviceAddress
                        });
                        Logger.Debug("deviceGattStatusCharacteristicTX ExceptionTaskSendStatus");
                    }
                }
                catch (OperationCanceledException ExceptionOperationCanceledExceptionTaskSendStatus)
                {
                    Logger.Debug("deviceGattStatusCharacteristicTX ExceptionOperationCanceledExceptionTaskSendStatus " + ExceptionOperationCanceledExceptionTaskSendStatus.Message);
                    OnDeviceNotification(new NotificationArgs()
                    {
                        NotificationType = NotificationType.SendStatusDeviceNotConnected,
                        DeviceAddress = DeviceAddress,
                        Exception = ExceptionOperationCanceledExceptionTaskSendStatus
                    });
                }
                catch (Exception ExceptionTaskSendStatus)
                {
                    Logger.Debug("deviceGattStatusCharacteristicTX ExceptionTaskSendStatus " + ExceptionTaskSendStatus.Message);
                    // Raises SessionInvalidated first when the error shows a closed session, then
                    // the status failure event below.
                    NoteIfInvalidated(ExceptionTaskSendStatus);
                    OnDeviceNotification(new NotificationArgs()
                    {
                        NotificationType = NotificationType.UnknownStatusFailure,
                        DeviceAddress = deviceAddress,
                        Exception = ExceptionTaskSendStatus
                    });
                }
            }
        }

        /// <summary>
        /// Starts CleanupAsync without awaiting it, so this returns before the characteristics and
        /// service have been released.
        /// </summary>
        public void CleanUp()
        {
            _ = CleanupAsync();
        }

        public async Task CleanupAsync()
        {
            Logger.Debug("DeviceService CleanUp");
            // Waiting on _gattGate lets a notification being routed, or a reconfiguration, finish
            // before anything is torn down.
            await _gattGate.WaitAsync();
            try
            {
                if (characteristics is not null)
                {
                    // Each characteristic is unsubscribed before it is removed, so no further
                    // notifications reach this instance. An empty list also makes the send loops'
                    // lookups return null.
                    while (characteristics.Count > 0)
                    {
                        var characteristic = characteristics.FirstOrDefault();

                        if (characteristic != null)
                        {
                            characteristic.ValueChanged -= CharacteristicValueChanged;
                            characteristics.Remove(characteristic);
                        }
                        else
                        {
                            // FirstOrDefault gives null only when the list holds a null entry, and
                            // leaving then keeps the loop from spinning on it.
                            break;
                        }
                    }
                }

                if (service is not null)
                {
                    // Captured in a local because service is set to null below while the
                    // thread-pool work may still be using it.
                    var serviceToCleanUp = service;

                    // Dispose the session and the service on the thread pool and give that a
                    // bounded time to finish. Holding the gate across the await keeps other GATT
                    // work out of the service being torn down beneath it.
                    await Task.WhenAny(
                        Task.Run(() =>
                        {
                            try
                            {
                                var session = serviceToCleanUp.Session;

                                if (session != null)
                                {
                                    // MaintainConnection is turned off before the session is
                                    // disposed, so the session no longer asks the system to keep
                                    // the link open.
                                    session.MaintainConnection = false;
                                    session.Dispose();
                                }

                                serviceToCleanUp.Dispose();
                            }
                            catch (Exception ex)
                            {
                                // Errors from disposal are only logged, so cleanup continues and
                                // service is still cleared.
                                Logger.Debug("DeviceService CleanUp " + ex.Message);
                            }
                        }),
                        Task.Delay(TimeSpan.FromSeconds(5)));

                    // Cleared whether or not disposal finished within 5 seconds. From here
                    // DeviceAddress returns 0 and ServiceUuidMatch returns false.
                    service = null;
                }
            }
            finally
            {
                _gattGate.Release();
            }
        }

        /// <summary>
        /// Requests cancellation of any data/status send in flight and waits a bounded time for
        /// the sends to finish.
        /// </summary>
        public async Task CancelSendDataAsync()
        {
            // Both streams are cancelled. A send only sees this during the pause between frames,
            // so a write already waiting on the 5000 ms timeout runs until it finishes.
            CancelSend(ctsSendCommandTask, "data");
            CancelSend(ctsSendStatusTask, "status");

            var pending = new List<Task>();

            // The fields are copied into locals because SendData's finally can set them to null at
            // any moment.
            var commandTask = sendCommandTask;
            if (commandTask is not null)
                pending.Add(commandTask);

            var statusTask = sendStatusTask;
            if (statusTask is not null)
                pending.Add(statusTask);

            // With no send running there is nothing to wait for, so this returns at once.
            if (pending.Count == 0)
                return;

            try
            {
                // Waits at most 2 seconds. With a write still within its 5000 ms timeout, this can
                // return while that send is still running.
                await Task.WhenAny(Task.WhenAll(pending), Task.Delay(TimeSpan.FromSeconds(2)));
            }
            catch (Exception e)
            {
                Logger.Debug("CancelSendDataAsync " + e.Message);
            }
        }

        /// <summary>
        /// Cancels one stream's source; a null source means no send is running on that stream.
        /// </summary>
        private void CancelSend(CancellationTokenSource? cancellationTokenSource, string stream)
        {
            if (cancellationTokenSource is null)
                return;

            try
            {
                cancellationTokenSource.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The send finished and cleaned up between the check above and the cancel.
            }
            catch (Exception e)
            {
                Logger.Debug("CancelSend " + stream + " " + e.Message);
            }
        }

        /// <summary>
        /// Returns true when an error shows the session this service is bound to has been shut
        /// down - that is, when the error or one of its inner errors is an
        /// <see cref="ObjectDisposedException"/>. The first time, the device is reported as
        /// invalidated.
        /// </summary>
        private bool NoteIfInvalidated(Exception ex)
        {
            // Errors that are not closed-object errors leave the flag alone and return false, so
            // the caller handles them as ordinary failures.
            if (!IsObjectDisposed(ex))
            {
                return false;
            }

            // Interlocked.Exchange sets the flag and returns its old value in one step, so even
            // when two failures race, only one logs and raises SessionInvalidated.
            if (Interlocked.Exchange(ref invalidated, 1) == 0)
            {
                Logger.Error($"Gatt objects for {deviceAddress:X12} have been closed underneath us - the device cannot be used again on this session");

                OnDeviceNotification(new NotificationArgs()
                {
                    NotificationType = NotificationType.SessionInvalidated,
                    DeviceAddress = deviceAddress,
                    Exception = ex
                });
            }

            // Later closed-session errors return true as well, so callers keep leaving out their
            // own failure events without raising SessionInvalidated again.
            return true;
        }

        private static bool IsObjectDisposed(Exception ex)
        {
            // Walks the InnerException chain, since WinRT and Task errors often wrap the
            // ObjectDisposedException one or more levels down.
            for (Exception? e = ex; e is not null; e = e.InnerException)
            {
                if (e is ObjectDisposedException)
                {
                    return true;
                }

                // An AggregateException's InnerException holds only its first error, so every
                // inner error is searched instead. For example, an aggregate holding an
                // IOException and an ObjectDisposedException is found through the second.
                if (e is AggregateException aggregate)
                {
                    foreach (var inner in aggregate.InnerExceptions)
                    {
                        if (IsObjectDisposed(inner))
                        {
                            return true;
                        }
                    }

                    // The aggregate's inner errors have all been searched, so its InnerException
                    // chain is not walked again.
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// True while SendData or SendStatus is between its counter increment and decrement, which
        /// includes time spent waiting on a write timeout.
        /// </summary>
        public bool commandInProgress => Volatile.Read(ref sendsInProgress) > 0;

        public bool CommandInProgress()
        {
            return commandInProgress;
        }

        /// <summary>
        /// Handlers run on the caller's thread, and an exception thrown by a handler comes back out
        /// of the method that raised the event.
        /// </summary>
        private void OnDeviceNotification(NotificationArgs e)
        {
            this.DeviceNotification?.Invoke(e);
        }

        /// <summary>
        /// Empty when no service or session is bound, for example after CleanupAsync has cleared
        /// service.
        /// </summary>
        private string DeviceId
        {
            get
            {
                // If we don't have a valid system device, then return a blank Id.
                if (service is null || service.Session is null)
                {
                    return string.Empty;
                }

                return service.Session.DeviceId.Id;
            }
        }

        private ulong DeviceAddress
        {
            //Getting the Bluetooth address.
            get
            {
                try
                {
                    // Reports 0 while nothing is bound, so events raised after cleanup through
                    // this property carry 0 and not the stored address.
                    return service is not null && service.Session is not null ? deviceAddress : 0;
                }
                catch (Exception)
                {
                    // If reading Session throws, the raw stored address is returned instead, so an
                    // event can still name the device.
                    return deviceAddress;
                }
            }
        }


        /// <summary>
        /// Set by the owner; this class only reads it. Log lines print it as 12 upper-case hex
        /// digits with leading zeros.
        /// </summary>
        public ulong deviceAddress;

        /// <summary>
        /// Set by the owner before configuration and set to null by CleanupAsync; most members
        /// check it for null first.
        /// </summary>
        public GattDeviceService? service;

        /// <summary>
        /// Changed only through Interlocked and read through Volatile, because the data and status
        /// sends update it from different threads.
        /// </summary>
        private int sendsInProgress;

        /// <summary>
        /// Holds the status send's source only while that send runs, so CancelSendDataAsync can
        /// cancel it.
        /// </summary>
        private CancellationTokenSource? ctsSendStatusTask;
        private CancellationTokenSource? ctsSendCommandTask;

        /// <summary>
        /// The running send loop for each stream, kept so CancelSendDataAsync can wait for it after
        /// asking it to cancel.
        /// </summary>
        private Task? sendStatusTask;
        private Task? sendCommandTask;

    }
}
