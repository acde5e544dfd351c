/*
 * Wraps one GATT service of a connected Bluetooth LE device. It subscribes to the service's
 * notifying characteristics, turns incoming values into NotificationArgs events, and writes
 * outgoing data and status buffers in MTU-sized chunks. Which characteristics it expects, writes
 * to and listens on depends on which of three service UUIDs the wrapped service has.
 * ConfigureServiceForNotifications must run first, because the send paths and the notification
 * routing look characteristics up in the list it fills, and CleanUp unhooks handlers and disposes
 * the service and its session. Data sends and status sends are each serialized through their own
 * task queue, and their outcome is reported through the DeviceNotification event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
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
using Windows.Devices.Enumeration;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace DorlaDex.Common.TransferService.BluetoothLE.Models
{
    public class DeviceService : IDeviceService
    {
        private ILogger Logger;
        private IServiceConfig serviceConfig;

        /// <summary>
        /// Address put into every notification, but it is read through DeviceAddress, which yields
        /// 0 whenever service or its session is null, so notifications raised after CleanUp carry
        /// address 0.
        /// </summary>
        public ulong deviceAddress;
        public GattDeviceService service;
        /// <summary>
        /// Holds only characteristics whose descriptor write succeeded during
        /// ConfigureServiceForNotifications. The TX lookups, ReConfigureServiceForNotifications and
        /// CleanUp all work from this list, so an empty list makes every send report
        /// DeviceNotConnected.
        /// </summary>
        public List<GattCharacteristic> characteristics = new List<GattCharacteristic>();
        /// <summary>
        /// Replaced with a fresh source before each status send; only its token's wait handle is
        /// used, to cut short the pause between chunks.
        /// </summary>
        private CancellationTokenSource ctsSendStatusTask;
        /// <summary>
        /// Same role for data sends; CancelSendDataTask cancels it, which ends the running chunk
        /// loop at its next pause.
        /// </summary>
        private CancellationTokenSource ctsSendCommandTask;
        /// <summary>
        /// Queue of pending SendData wrapper tasks, guarded by SendDataTaskLock. Each new send
        /// waits on a snapshot of it, and each finished send removes the head entry.
        /// </summary>
        private List<Task> ListSendDataTask = new List<Task>();
        private object SendDataTaskLock = new object();
        /// <summary>
        /// Status counterpart of ListSendDataTask, guarded by SendStatusTaskLock, so the status
        /// queue never waits on data sends.
        /// </summary>
        private List<Task> ListSendStatusTask = new List<Task>();
        private object SendStatusTaskLock = new object();
        private Task sendStatusTask;
        /// <summary>
        /// Latest TaskSendData task, kept so CancelSendDataTask can wait for it to finish before
        /// disposing it.
        /// </summary>
        private Task sendCommandTask;

        public DeviceService(ILogger Logger, IServiceConfig serviceConfig)
        {
            this.Logger = Logger;
            this.serviceConfig = serviceConfig;
        }

        private string DeviceId
        {
            get
            {
                if (service == null || service.Session == null) return string.Empty;
                return service.Session.DeviceId.Id;
            }
        }

        /// <summary>
        /// Returns 0 once the service or its session is gone, even though deviceAddress keeps its
        /// value.
        /// </summary>
        private ulong DeviceAddress
        {
            get
            {
                if (service == null || service.Session == null) return 0;
                return deviceAddress;
            }
        }

        public bool CommandInProgress() => this.commandInProgress;

        /// <summary>
        /// Set true when a queued data or status send starts and false when its chunk loop ends or
        /// fails. Both paths share this one flag.
        /// </summary>
        public bool commandInProgress { get; set; }

        /// <summary>
        /// Picks the characteristic data is written to: DataCharacteristicTX by default,
        /// FidoWriteCharacteristic on the FIDO service, and RX_CHAR_UUID on the SERVICE_UUID
        /// service. Returns null when the chosen characteristic is not in the list.
        /// </summary>
        private GattCharacteristic deviceGattDataCharacteristicTX
        {
            get
            {
                GattCharacteristic gattCharacteristic = characteristics.FirstOrDefault(x => x.Uuid.Equals(GattGUID.DataCharacteristicTX));
                if (service != null && service.Uuid.Equals(GattGUID.FidoCommsService))
                {
                    gattCharacteristic = characteristics.FirstOrDefault(x => x.Uuid.Equals(GattGUID.FidoWriteCharacteristic));
                }
                if (service != null && service.Uuid.Equals(DorlaDex.Common.TransferService.Core.Consts.GattGUID.SERVICE_UUID))
                {
                    gattCharacteristic = characteristics.FirstOrDefault(x => x.Uuid.Equals(GattGUID.RX_CHAR_UUID));
                }
                return gattCharacteristic;
            }
        }

        /// <summary>
        /// Uses the same UUID whatever the wrapped service is; null when no such characteristic was
        /// stored.
        /// </summary>
        private GattCharacteristic deviceGattStatusCharacteristicTX
        {
            get => characteristics.FirstOrDefault(x => x.Uuid.Equals(GattGUID.StatusCharacteristicTX));
        }

        public delegate void DeviceNotificationHandler(NotificationArgs e);

        public event DeviceNotificationHandler DeviceNotification;

        private void OnDeviceNotification(NotificationArgs e)
        {
            DeviceNotification?.Invoke(e);
        }

        /// <summary>
        /// Returns false after CleanUp, since service is then null.
        /// </summary>
        public bool ServiceUuidMatch(Guid serviceUuid)
        {
            if (service != null)
            {
                return service.Uuid.Equals(serviceUuid);
            }

            return false;
        }

        /// <summary>
        /// Reads the service's characteristics, keeps those in the expected list for this service,
        /// and writes each one's client configuration descriptor: Notify for those in the notify
        /// list, None for the rest. Only characteristics whose write succeeded are added to
        /// characteristics.
        /// </summary>
        public async Task<bool> ConfigureServiceForNotifications(bool reconnect = false)
        {
            bool configuredSuccessfully = false;
            try
            {
                Logger.Debug("ConfigureServiceForNotifications");
                // Uncached makes the first connection query the device for its characteristics; on
                // reconnect the system's cached table is read instead.
                BluetoothCacheMode cacheMode = reconnect ? BluetoothCacheMode.Cached : BluetoothCacheMode.Uncached;
                GattCharacteristicsResult gattCharacteristics = await service.GetCharacteristicsAsync(cacheMode);
                Logger.Debug($"Service {Convert.ToString(service.Uuid)} has {gattCharacteristics.Characteristics.Count} characteristics");

                // The defaults cover the four-characteristic data/status layout; the two checks
                // below replace them for the FIDO service and for the SERVICE_UUID service, where
                // two characteristics are expected.
                List<Guid> listExpectedCharacteristics = new List<Guid>()
                {
                    GattGUID.DataCharacteristicTX,
                    GattGUID.StatusCharacteristicTX,
                    GattGUID.DataCharacteristicRX,
                    GattGUID.StatusCharacteristicRX
                };
                if (service.Uuid.Equals(GattGUID.FidoCommsService))
                {
                    listExpectedCharacteristics = new List<Guid>()
                    {
                        GattGUID.FidoWriteCharacteristic,
                        GattGUID.FidoNotifyCharacteristic,
                        GattGUID.FidoReadCharacteristic,
                        GattGUID.FidoReadWriteCharacteristic
                    };
                }
                if (service.Uuid.Equals(DorlaDex.Common.TransferService.Core.Consts.GattGUID.SERVICE_UUID))
                {
                    listExpectedCharacteristics = new List<Guid>()
                    {
                        DorlaDex.Common.TransferService.Core.Consts.GattGUID.TX_CHAR_UUID,
                        DorlaDex.Common.TransferService.Core.Consts.GattGUID.RX_CHAR_UUID
                    };
                }

                // Only these get Notify and a ValueChanged handler. On the SERVICE_UUID service
                // TX_CHAR_UUID is the one listened on, while RX_CHAR_UUID gets None and is the one
                // written to.
                List<Guid> listNotifyCharacteristics = new List<Guid>()
                {
                    GattGUID.DataCharacteristicRX,
                    GattGUID.StatusCharacteristicRX
                };
                if (service.Uuid.Equals(GattGUID.FidoCommsService))
                {
                    listNotifyCharacteristics = new List<Guid>()
                    {
                        GattGUID.FidoNotifyCharacteristic
                    };
                }
                if (service.Uuid.Equals(DorlaDex.Common.TransferService.Core.Consts.GattGUID.SERVICE_UUID))
                {
                    listNotifyCharacteristics = new List<Guid>()
                    {
                        DorlaDex.Common.TransferService.Core.Consts.GattGUID.TX_CHAR_UUID
                    };
                }

                foreach (GattCharacteristic gattCharacteristic in gattCharacteristics.Characteristics)
                {
                    Logger.Debug($"Characteristic {Convert.ToString(gattCharacteristic.Uuid)} properties: {gattCharacteristic.CharacteristicProperties}");
                    // Characteristics outside the expected list are skipped and never stored, so
                    // the TX lookups can never return them.
                    if (!listExpectedCharacteristics.Contains(gattCharacteristic.Uuid))
                    {
                        continue;
                    }

                    bool notify = listNotifyCharacteristics.Contains(gattCharacteristic.Uuid);
                    var success = await ConfigureCharacteristic(gattCharacteristic, notify);
                    if (success)
                    {
                        characteristics.Add(gattCharacteristic);
                    }
                }

                // True only when every expected characteristic was configured. On the FIDO
                // service, 3 successful writes out of 4 give false, although those 3 are kept in
                // characteristics.
                if (characteristics.Count == listExpectedCharacteristics.Count)
                {
                    configuredSuccessfully = true;
                }
            }
            catch (Exception e)
            {
                // Any failure, including service being null after CleanUp, is logged and raised as
                // ExceptionConfigureForNotifications instead of being thrown to the caller.
                Logger.Error(e.Message ?? "");
                OnDeviceNotification(new NotificationArgs
                {
                    NotificationType = NotificationType.ExceptionConfigureForNotifications,
                    DeviceAddress = DeviceAddress,
                    Exception = e
                });
                configuredSuccessfully = false;
            }

            return configuredSuccessfully;
        }

        /// <summary>
        /// Rewrites the descriptors of the characteristics already stored, without rediscovering
        /// them or changing the list. The return value therefore reflects how many are stored, not
        /// whether these writes succeeded.
        /// </summary>
        public async Task<bool> ReConfigureServiceForNotifications()
        {
            bool configuredSuccessfully = false;
            try
            {
                Logger.Debug("ReConfigureServiceForNotifications");

                List<Guid> listExpectedCharacteristics = new List<Guid>()
                {
                    GattGUID.DataCharacteristicTX,
                    GattGUID.StatusCharacteristicTX,
                    GattGUID.DataCharacteristicRX,
                    GattGUID.StatusCharacteristicRX
                };
                if (service.Uuid.Equals(GattGUID.FidoCommsService))
                {
                    listExpectedCharacteristics = new List<Guid>()
                    {
                        GattGUID.FidoWriteCharacteristic,
                        GattGUID.FidoNotifyCharacteristic,
                        GattGUID.FidoReadCharacteristic,
                        GattGUID.FidoReadWriteCharacteristic
                    };
                }
                if (service.Uuid.Equals(DorlaDex.Common.TransferService.Core.Consts.GattGUID.SERVICE_UUID))
                {
                    listExpectedCharacteristics = new List<Guid>()
                    {
                        DorlaDex.Common.TransferService.Core.Consts.GattGUID.TX_CHAR_UUID,
                        DorlaDex.Common.TransferService.Core.Consts.GattGUID.RX_CHAR_UUID
                    };
                }

                List<Guid> listNotifyCharacteristics = new List<Guid>()
                {
                    GattGUID.DataCharacteristicRX,
                    GattGUID.StatusCharacteristicRX
                };
                if (service.Uuid.Equals(GattGUID.FidoCommsService))
                {
                    listNotifyCharacteristics = new List<Guid>()
                    {
                        GattGUID.FidoNotifyCharacteristic
                    };
                }
                if (service.Uuid.Equals(DorlaDex.Common.TransferService.Core.Consts.GattGUID.SERVICE_UUID))
                {
                    listNotifyCharacteristics = new List<Guid>()
                    {
                        DorlaDex.Common.TransferService.Core.Consts.GattGUID.TX_CHAR_UUID
                    };
                }

                foreach (GattCharacteristic gattCharacteristic in characteristics)
                {
                    Logger.Debug($"Characteristic {Convert.ToString(gattCharacteristic.Uuid)} properties: {gattCharacteristic.CharacteristicProperties}");
                    if (!listExpectedCharacteristics.Contains(gattCharacteristic.Uuid))
                    {
                        continue;
                    }

                    bool notify = listNotifyCharacteristics.Contains(gattCharacteristic.Uuid);
                    // The result is ignored here; a failed write leaves the characteristic in the
                    // list.
                    await ConfigureCharacteristic(gattCharacteristic, notify);
                }

                if (characteristics.Count == listExpectedCharacteristics.Count)
                {
                    configuredSuccessfully = true;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message ?? "");
                OnDeviceNotification(new NotificationArgs
                {
                    NotificationType = NotificationType.ExceptionConfigureForNotifications,
                    DeviceAddress = DeviceAddress,
                    Exception = e
                });
                configuredSuccessfully = false;
            }

            return configuredSuccessfully;
        }

        /// <summary>
        /// Writes the descriptor and, only on success with notify, hooks
        /// CharacteristicValueChanged. A failed status is logged with the characteristic and
        /// service UUIDs and returns false; exceptions from the write reach the caller's catch.
        /// </summary>
        private async Task<bool> ConfigureCharacteristic(GattCharacteristic gattCharacteristic, bool notify)
        {
            GattCommunicationStatus status = await gattCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(notify ? GattClientCharacteristicConfigurationDescriptorValue.Notify : GattClientCharacteristicConfigurationDescriptorValue.None);
            if (status == GattCommunicationStatus.Success)
            {
                if (notify)
                {
                    gattCharacteristic.ValueChanged += CharacteristicValueChanged;
                }
                return true;
            }
            else
            {
                Logger.Debug($"ConfigureCharacteristic {gattCharacteristic.Uuid} ({gattCharacteristic.Service.Uuid}) status {status} notify {notify}");
            }
            return false;
        }

        /// <summary>
        /// Static, so value changes from every DeviceService instance are handled one at a time,
        /// not just those of this service.
        /// </summary>
        private static readonly object LockCharacteristicValueChanged = new object();
        private void CharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            lock (LockCharacteristicValueChanged)
            {
                // Copies the WinRT buffer into a managed array before routing, so each
                // notification carries its own byte array.
                byte[] dataValue = new byte[args.CharacteristicValue.Length];
                DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(dataValue);
                // With echo on, the received bytes are queued back to the peer through SendData.
                // The returned task is not awaited, so the handler does not wait for the echo to
                // be written.
                if (Utils.EchoReceivedMessages)
                {
                    SendData(dataValue);
                }

                // DataCharacteristicRX and TX_CHAR_UUID both surface as RXData, and
                // StatusCharacteristicRX as RXStatus. FIDO notifications are only logged, and any
                // other sender is ignored.
                if (sender.Uuid.Equals(GattGUID.DataCharacteristicRX))
                {
                    OnDeviceNotification(new NotificationArgs
                    {
                        NotificationType = NotificationType.RXData,
                        DeviceAddress = DeviceAddress,
                        Data = dataValue
                    });
                }
                else if (sender.Uuid.Equals(GattGUID.StatusCharacteristicRX))
                {
                    OnDeviceNotification(new NotificationArgs
                    {
                        NotificationType = NotificationType.RXStatus,
                        DeviceAddress = DeviceAddress,
                        Data = dataValue
                    });
                }
                else if (sender.Uuid.Equals(DorlaDex.Common.TransferService.Core.Consts.GattGUID.TX_CHAR_UUID))
                {
                    OnDeviceNotification(new NotificationArgs
                    {
                        NotificationType = NotificationType.RXData,
                        DeviceAddress = DeviceAddress,
                        Data = dataValue
                    });
                }
                else if (sender.Uuid.Equals(GattGUID.FidoNotifyCharacteristic))
                {
                    Logger.Debug($"FIDO CharacteristicValueChanged - RawData Length {dataValue.Length} {Utils.ByteArrayToString(dataValue)}");
                }
            }
        }

        /// <summary>
        /// Serializes data sends: each call snapshots the queue, starts a wrapper that awaits every
        /// snapshotted task before writing, then appends the wrapper to the queue and awaits it.
        /// For calls A, B and C made one after another without awaiting, B waits on A, and C waits
        /// on A and B.
        /// </summary>
        public async Task SendData(IReadOnlyCollection<byte> readOnlyBuffer)
        {
            List<Task> ListSendDataTaskInProgress = new List<Task>();
            lock (SendDataTaskLock)
            {
                ListSendDataTaskInProgress = ListSendDataTask.ToList();
            }
            Task newTask = null;
            newTask = Task.Run(async () =>
            {
                // Skips the wrapper's own task, so it never waits on itself.
                foreach (var t in ListSendDataTaskInProgress)
                {
                    if (t != newTask)
                    {
                        await t;
                    }
                }

                // The token source is replaced only after earlier sends have finished, so a cancel
                // reaches just the send that is running.
                commandInProgress = true;
                ctsSendCommandTask?.Dispose();
                ctsSendCommandTask = new CancellationTokenSource();
                sendCommandTask = TaskSendData(readOnlyBuffer.ToArray());
                await sendCommandTask;

                // Each send waits for all earlier ones, so the head entry removed here belongs to
                // the send that just finished; the Count check tolerates an empty list.
                lock (SendDataTaskLock)
                {
                    if (ListSendDataTask.Count > 0)
                    {
                        ListSendDataTask.RemoveAt(0);
                    }
                }
            });

            lock (SendDataTaskLock)
            {
                // Added after Task.Run returns, so any later call sees this task in its snapshot.
                ListSendDataTask.Add(newTask);
            }

            await newTask;
        }

        /// <summary>
        /// Writes the buffer to the data TX characteristic in chunks of GetTXMTULength bytes,
        /// pausing SendDelay between chunks, and reports TXDataComplete or TXData. With 50 bytes
        /// and a 20-byte chunk length, the writes are 20, 20 and 10 bytes with two pauses.
        /// </summary>
        private async Task TaskSendData(byte[] buffer)
        {
            // Starts as Unreachable, so a send that writes nothing, such as an empty buffer, is
            // reported as TXData and not as complete.
            GattCommunicationStatus deviceGattCommandCharacteristicStatus = GattCommunicationStatus.Unreachable;
            // No TX characteristic means none was stored during configuration or CleanUp emptied
            // the list; the attempt is reported as TXData with a DeviceNotConnected text.
            if (deviceGattDataCharacteristicTX == null)
            {
                commandInProgress = false;
                Logger.Debug("UnableToSendData to deviceGattDataCharacteristicTX: DeviceNotConnected");
                OnDeviceNotification(new NotificationArgs
                {
                    NotificationType = NotificationType.TXData,
                    DeviceAddress = DeviceAddress,
                    Text = "UnableToSendData: DeviceNotConnected"
                });
                return;
            }

            int bytesSent = 0;
            try
            {
                // The characteristic is looked up again before each chunk, so a CleanUp during a
                // send ends the loop before the next chunk.
                while (bytesSent < buffer.Length && deviceGattDataCharacteristicTX is { } dataCharacteristicTX)
                {
                    byte[] internalBuffer = buffer.Skip(bytesSent).Take(DataTransmission.GetTXMTULength(serviceConfig.OverrideMTUSize)).ToArray();
                    GattWriteOption gattWriteOption = GattWriteOption.WriteWithoutResponse;

                    // The FIDO service is written with response; every other service is written
                    // without response.
                    if (ServiceUuidMatch(GattGUID.FidoCommsService))
                    {
                        gattWriteOption = GattWriteOption.WriteWithResponse;
                    }
                    IBuffer writeBuffer = CryptographicBuffer.CreateFromByteArray(internalBuffer);
                    var deviceCommandTask = dataCharacteristicTX.WriteValueAsync(writeBuffer, gattWriteOption).AsTask();
                    // Each chunk gets 5 seconds. On timeout the loop stops without counting the
                    // chunk, so bytesSent stays short of the length and the send is reported as
                    // TXData.
                    var timeoutTask = Task.Delay(5000);
                    if (await Task.WhenAny(deviceCommandTask, timeoutTask) == timeoutTask)
                    {
                        Logger.Debug($"TIMEOUT WRITING TO deviceGattDataCharacteristicTX");
                        break;
                    }

                    // WhenAny returned the write task, so it has completed. A faulted write makes
                    // Result throw, which lands in the generic catch as TXDataException.
                    if (deviceCommandTask.IsCompleted)
                    {
                        deviceGattCommandCharacteristicStatus = deviceCommandTask.Result;
                    }

                    // A failed status is logged but the loop goes on; only the status of the last
                    // chunk written decides the outcome.
                    bytesSent += internalBuffer.Length;
                    if (deviceGattCommandCharacteristicStatus != GattCommunicationStatus.Success)
                    {
                        Logger.Debug($"deviceGattDataCharacteristicTX CharacteristicStatus: {deviceGattCommandCharacteristicStatus}");
                    }

                    if (bytesSent >= buffer.Length)
                    {
                        break;
                    }

                    // Blocks the thread for SendDelay unless the token is cancelled first. WaitAny
                    // returns 0 on cancellation and WaitHandle.WaitTimeout otherwise, so only
                    // cancellation breaks the loop early.
                    int signaled = WaitHandle.WaitAny(new[] { ctsSendCommandTask.Token.WaitHandle }, DataTransmission.SendDelay);
                    if (signaled == 0)
                    {
                        break;
                    }
                }

                commandInProgress = false;
                // Success is reported only if the whole buffer was written and the last write
                // returned Success. A timeout, a cancellation or a missing characteristic is
                // reported as a plain TXData notification.
                if (deviceGattCommandCharacteristicStatus == GattCommunicationStatus.Success && bytesSent >= buffer.Length)
                {
                    OnDeviceNotification(new NotificationArgs
                    {
                        NotificationType = NotificationType.TXDataComplete,
                        DeviceAddress = DeviceAddress
                    });
                }
                else
                {
                    OnDeviceNotification(new NotificationArgs
                    {
                        NotificationType = NotificationType.TXData,
                        DeviceAddress = DeviceAddress
                    });
                    Logger.Debug($"deviceGattDataCharacteristicTX ExceptionTaskSendData");
                }
            }
            catch (OperationCanceledException e)
            {
                // An OperationCanceledException is reported as TXData with the exception attached,
                // while any other exception raises TXDataException.
                commandInProgress = false;
                Logger.Debug($"deviceGattDataCharacteristicTX ExceptionOperationCanceledExceptionTaskSendData {e.Message}");
                OnDeviceNotification(new NotificationArgs
                {
                    NotificationType = NotificationType.TXData,
                    DeviceAddress = DeviceAddress,
                    Exception = e
                });
            }
            catch (Exception e)
            {
                commandInProgress = false;
                Logger.Debug($"deviceGattDataCharacteristicTX ExceptionTaskSendData {e.Message}");
                OnDeviceNotification(new NotificationArgs
                {
                    NotificationType = NotificationType.TXDataException,
                    DeviceAddress = DeviceAddress,
                    Exception = e
                });
            }
        }

        /// <summary>
        /// Same queueing as SendData but with its own list and lock, so a status send can run at
        /// the same time as a data send.
        /// </summary>
        public async Task SendStatus(IReadOnlyCollection<byte> readOnlyBuffer)
        {
            List<Task> ListSendStatusTaskInProgress = new List<Task>();
            lock (SendStatusTaskLock)
            {
                ListSendStatusTaskInProgress = ListSendStatusTask.ToList();
            }
            Task newTask = null;
            newTask = Task.Run(async () =>
            {
                foreach (var t in ListSendStatusTaskInProgress)
                {
                    if (t != newTask)
                    {
                        await t;
                    }
                }

                commandInProgress = true;
                ctsSendStatusTask?.Dispose();
                ctsSendStatusTask = new CancellationTokenSource();
                sendStatusTask = TaskSendStatus(readOnlyBuffer.ToArray());
                await sendStatusTask;

                lock (SendStatusTaskLock)
                {
                    if (ListSendStatusTask.Count > 0)
                    {
                        ListSendStatusTask.RemoveAt(0);
                    }
                }
            });

            lock (SendStatusTaskLock)
            {
                ListSendStatusTask.Add(newTask);
            }

            await newTask;
        }

        /// <summary>
        /// Same chunked write as TaskSendData, but on StatusCharacteristicTX, always without
        /// response, and reporting TXStatusComplete, TXStatus or TXStatusException.
        /// </summary>
        private async Task TaskSendStatus(byte[] buffer)
        {
            PacketStatus packetStatus = new PacketStatus(DeviceAddress, buffer);
            GattCommunicationStatus deviceGattCommandCharacteristicStatus = GattCommunicationStatus.Unreachable;
            if (deviceGattStatusCharacteristicTX == null)
            {
                commandInProgress = false;
                Logger.Debug("UnableToSendStatus to deviceGattStatusCharacteristicTX: DeviceNotConnected");
                OnDeviceNotification(new NotificationArgs
                {
                    NotificationType = NotificationType.TXStatus,
                    DeviceAddress = DeviceAddress,
                    Text = "UnableToSendStatus: DeviceNotConnected"
                });
                return;
            }

            int bytesSent = 0;
            try
            {
                while (bytesSent < buffer.Length && deviceGattStatusCharacteristicTX is { } statusCharacteristicTX)
                {
                    byte[] internalBuffer = buffer.Skip(bytesSent).Take(DataTransmission.GetTXMTULength(serviceConfig.OverrideMTUSize)).ToArray();
                    IBuffer writeBuffer = CryptographicBuffer.CreateFromByteArray(internalBuffer);
                    var deviceStatusTask = statusCharacteristicTX.WriteValueAsync(writeBuffer, GattWriteOption.WriteWithoutResponse).AsTask();
                    var timeoutTask = Task.Delay(5000);
                    // A write still pending after 5 seconds ends the loop with that chunk
                    // uncounted, so the send is reported as TXStatus.
                    if (await Task.WhenAny(deviceStatusTask, timeoutTask) == timeoutTask)
                    {
                        Logger.Debug($"TIMEOUT WRITING TO deviceGattStatusCharacteristicTX");
                        break;
                    }

                    if (deviceStatusTask.IsCompleted)
                    {
                        deviceGattCommandCharacteristicStatus = deviceStatusTask.Result;
                    }

                    bytesSent += internalBuffer.Length;
                    if (deviceGattCommandCharacteristicStatus != GattCommunicationStatus.Success)
                    {
                        Logger.Debug($"deviceGattStatusCharacteristicTX CharacteristicStatus: {deviceGattCommandCharacteristicStatus}");
                    }

                    if (bytesSent >= buffer.Length)
                    {
                        break;
                    }

                    // The pause ends early only when ctsSendStatusTask is cancelled.
                    int signaled = WaitHandle.WaitAny(new[] { ctsSendStatusTask.Token.WaitHandle }, DataTransmission.SendDelay);
                    if (signaled == 0)
                    {
                        break;
                    }
                }

                commandInProgress = false;
                if (deviceGattCommandCharacteristicStatus == GattCommunicationStatus.Success && bytesSent >= buffer.Length)
                {
                    OnDeviceNotification(new NotificationArgs
                    {
                        NotificationType = NotificationType.TXStatusComplete,
                        DeviceAddress = DeviceAddress
                    });
                }
                else
                {
                    OnDeviceNotification(new NotificationArgs
                    {
                        NotificationType = NotificationType.TXStatus,
                        DeviceAddress = DeviceAddress
                    });
                    Logger.Debug($"deviceGattStatusCharacteristicTX ExceptionTaskSendStatus");
                }
            }
            catch (OperationCanceledException e)
            {
                commandInProgress = false;
                Logger.Debug($"deviceGattStatusCharacteristicTX ExceptionOperationCanceledExceptionTaskSendStatus {e.Message}");
                OnDeviceNotification(new NotificationArgs
                {
                    NotificationType = NotificationType.TXStatus,
                    DeviceAddress = DeviceAddress,
                    Exception = e
                });
            }
            catch (Exception e)
            {
                commandInProgress = false;
                Logger.Debug($"deviceGattStatusCharacteristicTX ExceptionTaskSendStatus {e.Message}");
                OnDeviceNotification(new NotificationArgs
                {
                    NotificationType = NotificationType.TXStatusException,
                    DeviceAddress = DeviceAddress,
                    Exception = e
                });
            }
        }

        /// <summary>
        /// Detaches the value-changed handler from each stored characteristic and empties the list,
        /// then disposes the session and the service and drops the reference. Afterwards
        /// DeviceAddress is 0, ServiceUuidMatch returns false, and sends report DeviceNotConnected.
        /// </summary>
        public void CleanUp()
        {
            Logger.Debug("DeviceService CleanUp");
            if (characteristics != null)
            {
                // Taking the first entry on each pass removes items without modifying the list
                // while it is being enumerated.
                while (characteristics.Count > 0)
                {
                    GattCharacteristic gattCharacteristic = characteristics.FirstOrDefault();
                    if (gattCharacteristic == null)
                    {
                        break;
                    }

                    gattCharacteristic.ValueChanged -= CharacteristicValueChanged;
                    characteristics.Remove(gattCharacteristic);
                    gattCharacteristic = null;
                }
            }
            if (service != null)
            {
                if (service.Session != null)
                {
                    service.Session.Dispose();
                }
                service.Dispose();
                service = null;
            }
        }

        /// <summary>
        /// Signals the running data send to stop at its next pause, blocks the caller until that
        /// send finishes, then disposes and clears both the token source and the task. A chunk
        /// write already in progress is not interrupted, so the wait can last up to its 5-second
        /// timeout. Sends still queued run afterwards, each with a new token source.
        /// </summary>
        public void CancelSendDataTask()
        {
            ctsSendCommandTask?.Cancel();
            sendCommandTask?.Wait();
            ctsSendCommandTask?.Dispose();
            sendCommandTask?.Dispose();
            ctsSendCommandTask = null;
            sendCommandTask = null;
        }
    }
}
