/*
 * Runs a request-reply client over a named virtual channel. OpenChannel opens the handle and
 * starts two background loops: ReadLoop copies raw bytes from the channel into the shared maindata
 * buffer, and InterpretLoop cuts that buffer into length-prefixed frames and decodes each one as a
 * JSON message. Each public request method registers a TaskCompletionSource under its message's
 * ContextId in _taskLookup, sends the message through WriteMessage and awaits that task.
 * InterpretLoop completes the task whose id matches an incoming reply, and raises
 * CheckPacketsNotification for unmatched messages carrying id -1. OpenChannel has to run before
 * any request, since replies are only delivered while both loops run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Newtonsoft.Json;
using System.Text;
using DorlaDex.Common.Utilities;
using TransferService.VirtualChannel.Models.Models;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.VirtualChannel
{
    public class VirtualChannelImpl
    {
        /// <summary>
        /// Raised on a thread-pool thread for each incoming message whose ContextId is -1 and
        /// matches no pending request. The argument is null when that message is not a
        /// CheckPacketsReply.
        /// </summary>
        public event CheckPacketsNotificationHandler CheckPacketsNotification;

        /// <summary>
        /// Held around each channel read and each channel write, so a send waits while a read is
        /// blocked, for up to that read's 2000 ms timeout.
        /// </summary>
        private object readWriteLock = new object();

        /// <summary>
        /// Set by OpenChannel and used by every later read, write and close. It stays IntPtr.Zero
        /// if opening fails, and CloseChannel does not reset it.
        /// </summary>
        private IntPtr mHandle = IntPtr.Zero;

        /// <summary>
        /// Both loops test this at the top of each pass, and InterpretLoop also tests it while
        /// assembling a frame. Once it is true, each loop exits at its next check. CloseChannel
        /// does not change it.
        /// </summary>
        public bool closing = false;

        /// <summary>
        /// Byte queue shared by the two loops: ReadLoop appends received bytes at the end and
        /// InterpretLoop removes frames from the front. Both modify it only under lock(maindata).
        /// </summary>
        List<byte> maindata = new List<byte>();

        protected ILogger Logger;


        public VirtualChannelImpl(ILogger logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Returns to its caller at the first await. Because it is async void, callers cannot await
        /// it or observe its exceptions, which are only logged.
        /// </summary>
        public async void OpenChannel()
        {
            try
            {
                // Passes uint.MaxValue as the session argument, the helper's ChannelName and flag
                // 0x00000004. The returned handle is stored for all later channel calls.
                mHandle = WtsApi32.WTSVirtualChannelOpenEx(uint.MaxValue, VirtualChannelMessageBaseHelper.ChannelName, 0x00000004);
                // A zero handle is only logged: the method still waits and goes on to start both
                // loops.
                if (mHandle == IntPtr.Zero)
                {
                    Logger.Error($"OpenChannel Error null");
                }
                else
                {
                    Logger.Debug($"OpenChannel mHandle {mHandle}");
                }

                await Task.Delay(500);

                // InterpretLoop starts first. Each async void loop runs synchronously until its
                // first await, so InterpretLoop returns at once on the empty buffer, while
                // ReadLoop's first blocking read of up to 2000 ms runs before OpenChannel itself
                // finishes.
                InterpretLoop();
                ReadLoop();
            }
            catch (Exception ex)
            {
                Logger.Error($"OpenChannel Error {ex.Message}");
            }
        }

        /// <summary>
        /// Polls the channel. Each pass takes readWriteLock, reads up to 1600 bytes waiting at most
        /// 2000 ms, queues only the bytes actually read, then sleeps 250 ms. It does no framing, so
        /// one read may hold part of a frame or several frames.
        /// </summary>
        async void ReadLoop()
        {
            try
            {
                while (!closing)
                {
                    lock (readWriteLock)
                    {
                        byte[] data = new byte[1600];
                        int bytesRead = 0;

                        // A false return or a zero byte count adds nothing to the queue, and the
                        // loop tries again after the delay.
                        if (WtsApi32.WTSVirtualChannelRead(mHandle, 2000, data, data.Length, ref bytesRead))
                        {
                            if (bytesRead > 0)
                            {
                                Logger.Debug($"WTSVirtualChannelRead bytesRead {bytesRead} data.length {data.Length}");

                                // Copying exactly bytesRead bytes keeps the unused tail of the
                                // 1600-byte buffer out of maindata; after a 300-byte read, only
                                // those 300 bytes are queued.
                                var rtdata = new byte[bytesRead];

                                Buffer.BlockCopy(data, 0, rtdata, 0, bytesRead);

                                // The maindata lock is taken inside readWriteLock, while
                                // InterpretLoop takes only the maindata lock and WriteMessage only
                                // readWriteLock, so the two locks are never taken in opposite
                                // order.
                                lock (maindata)
                                {
                                    maindata.AddRange(rtdata);
                                }
                            }
                        }
                    }

                    await Task.Delay(250);
                }

                if (closing)
                {
                    Logger.Debug($"ReadLoop Exiting");
                }
            }
            catch(Exception ex)
            {
                // Any exception ends reading for good; it is logged and the loop is not restarted.
                Logger.Error($"ReadLoop Error {ex}");
            }
        }

        /// <summary>
        /// Each frame is a 4-byte length followed by that many bytes of UTF-8 JSON. A pass waits
        /// for the whole body, decodes it, routes it by ContextId and then sleeps 250 ms, so at
        /// most one frame is handled per pass.
        /// </summary>
        async void InterpretLoop()
        {
            try
            {
                while (!closing)
                {
                    // Requires more than 4 bytes, so a lone header waits until at least one body
                    // byte has arrived before it is consumed.
                    if (maindata.Count > 4)
                    {
                        int len = 0;

                        byte[] buf = null;

                        lock (maindata)
                        {
                            // BitConverter reads the length in the machine's byte order, and the
                            // header is then removed. For header bytes 0x10 0x00 0x00 0x00 on a
                            // little-endian machine, len is 16.
                            len = BitConverter.ToInt32(maindata.GetRange(0, 4).ToArray(), 0);
                            maindata.RemoveRange(0, 4);
                        }

                        using (var ms = new MemoryStream())
                        {
                            // Drains the body as ReadLoop delivers it, taking the smaller of len
                            // and the queued count on each pass. With len 3000 and 1596 bytes
                            // queued, the first pass takes 1596 and leaves len at 1404. Passes
                            // with nothing queued take 0 bytes and only wait 10 ms.
                            while (len > 0 && !closing)
                            {
                                int chunkSize = 0;

                                byte[] d;

                                lock (maindata)
                                {
                                    chunkSize = (len > maindata.Count) ? maindata.Count : len;
                                    d = maindata.GetRange(0, chunkSize).ToArray();
                                    maindata.RemoveRange(0, chunkSize);
                                }

                                len -= chunkSize;

                                if (chunkSize > 0)
                                {
                                    ms.Write(d, 0, d.Length);
                                }

                                await Task.Delay(10);
                            }

                            // If closing turns true mid-frame, the partial body gathered so far
                            // still goes on to decoding below.
                            ms.Position = 0;
                            buf = ms.ToArray();
                        }

                        // A zero or negative length skips the body loop entirely, so buf is empty
                        // and no message is produced for that header.
                        if (buf != null && buf.Length > 0)
                        {
                            VirtualChannelMessageBase msg;

                            // The whole frame is read back as UTF-8 text, and
                            // VirtualChannelMessageBaseHelper.GetMessageFromType turns that JSON
                            // into the message object used for routing.
                            using (var vrms = new MemoryStream(buf))
                            {
                                using (BinaryReader reader = new BinaryReader(vrms, Encoding.UTF8))
                                {
                                    var bytes = reader.ReadBytes((int)vrms.Length);
                                    var jsonString = Encoding.UTF8.GetString(bytes);
                                    msg = VirtualChannelMessageBaseHelper.GetMessageFromType(jsonString);
                                }

                                Logger.Debug($"InterpretLoop msg {msg.Type} contextId {msg.ContextId}");

                                // TryRemove both finds and unregisters the waiter, so a second
                                // reply with the same id no longer reaches it.
                                var removed = _taskLookup.TryRemove(msg.ContextId, out var task);

                                if (removed)
                                {
                                    // TrySetResult runs on the thread pool because these
                                    // TaskCompletionSources are created without
                                    // RunContinuationsAsynchronously. Called here directly, the
                                    // awaiting method's continuation could run inline on this
                                    // loop.
                                    Task.Run(() =>
                                    {
                                        task.TrySetResult(msg);
                                    });
                                }
                                else
                                {
                                    // Unmatched messages with any id other than -1 are dropped;
                                    // only the debug line above records them.
                                    if (msg.ContextId == -1)
                                    {
                                        Task.Run(() =>
                                        {
                                            CheckPacketsNotification(msg as CheckPacketsReply);
                                        });
                                    }
                                }
                            }
                        }
                    }

                    await Task.Delay(250);
                }

                if (closing)
                {
                    Logger.Debug($"InterpretLoop Exiting");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"InterpretLoop Error {ex}");
            }
        }

        /// <summary>
        /// Closes the handle but leaves mHandle and closing as they are, so the loops keep polling
        /// until closing is set.
        /// </summary>
        public void CloseChannel()
        {
            try
            {
                var ret = WtsApi32.WTSVirtualChannelClose(mHandle);
                Logger.Debug($"Close Channel mHandle {mHandle} ret {ret}");
            }
            catch(Exception ex)
            {
                Logger.Error($"Close Channel mHandle {mHandle} {ex}");
            }
        }

        /// <summary>
        /// Serialises message with Json.NET's default settings and sends its UTF-8 bytes in a
        /// single write under readWriteLock. BinaryWriter.Write(byte[]) adds no length prefix, so
        /// the bytes sent are the JSON text alone. Failures are only logged, never reported to the
        /// caller.
        /// </summary>
        private void WriteMessage<T>(T message)
        {
            try
            {
                lock (readWriteLock)
                {
                    byte[] data;

                    using (var ms = new MemoryStream())
                    {
                        using (var writer = new BinaryWriter(ms))
                        {
                            var jsonStr = JsonConvert.SerializeObject(message);
                            var bytesToSend = Encoding.UTF8.GetBytes(jsonStr);
                            writer.Write(bytesToSend);
                        }

                        data = ms.ToArray();
                    }

                    Logger.Debug($"WriteMessage mHandle {mHandle} type {(message as VirtualChannelMessageBase).Type} contextId {(message as VirtualChannelMessageBase).ContextId} data.length {data.Length}");

                    int bytesWritten = 0;

                    // Success needs both a true return and every byte written. A short write is
                    // logged as an error and is not retried.
                    if (WtsApi32.WTSVirtualChannelWrite(mHandle, data, data.Length, out bytesWritten) && bytesWritten == data.Length)
                    {
                        Logger.Info($"Sent! {bytesWritten} bytes");
                    }
                    else
                    {
                        Logger.Error($"Error");
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Error($"Somethings gone wrong: {ex.Message}");
            }
        }

        /// <summary>
        /// Pending requests keyed by ContextId. Each request method adds an entry before writing,
        /// and InterpretLoop removes it when the matching reply arrives. There is no timeout, so a
        /// request that was never sent or never answered keeps its entry, and its await never
        /// finishes.
        /// </summary>
        readonly ConcurrentDictionary<long, TaskCompletionSource<VirtualChannelMessageBase>> _taskLookup = new ConcurrentDictionary<long, TaskCompletionSource<VirtualChannelMessageBase>>();

        /// <summary>
        /// Shows the pattern every request method below follows: build the request, register a
        /// TaskCompletionSource under its ContextId, write it, await the reply. Registering before
        /// writing means even an immediate reply finds its waiter. The as cast yields null if the
        /// reply stored under that id is of another type.
        /// </summary>
        public async Task<PingResponse> Ping()
        {
            var msg = new PingRequest();

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            // TryAdd never replaces an existing entry. If this id is already pending, its reply
            // goes to the earlier waiter and this task keeps waiting.
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<PingRequest>(msg);

            return await tcs.Task as PingResponse;
        }

        /// <summary>
        /// The reply to this request arrives through the id registered here. Unsolicited
        /// CheckPacketsReply messages with id -1 go to CheckPacketsNotification instead.
        /// </summary>
        public async Task<CheckPacketsReply> CheckPackets(ulong deviceAddress, long lastRequested)
        {
            var msg = new CheckPacketsRequest()
            {
                deviceAddress = deviceAddress,
                lastRequested = lastRequested
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<CheckPacketsRequest>(msg);

            return await tcs.Task as CheckPacketsReply;
        }

        public async Task<GetDeviceFromAddressReply> GetDeviceFromAddress(ulong deviceAddress)
        {
            var msg = new GetDeviceFromAddressRequest()
            {
                deviceAddress = deviceAddress
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<GetDeviceFromAddressRequest>(msg);

            return await tcs.Task as GetDeviceFromAddressReply;
        }

        public async Task<GetCommandHistoryReply> GetCommandHistory(ulong deviceAddress)
        {
            var msg = new GetCommandHistoryRequest()
            {
                deviceAddress = deviceAddress
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<GetCommandHistoryRequest>(msg);

            return await tcs.Task as GetCommandHistoryReply;
        }

        public async Task<GetTXMaxFrameSizeReply> GetTXMaxFrameSize()
        {
            var msg = new GetTXMaxFrameSizeRequest();
            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<GetTXMaxFrameSizeRequest>(msg);

            return await tcs.Task as GetTXMaxFrameSizeReply;
        }

        public async Task<GetRXMaxFrameSizeReply> GetRXMaxFrameSize()
        {
            var msg = new GetRXMaxFrameSizeRequest();
            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<GetRXMaxFrameSizeRequest>(msg);

            return await tcs.Task as GetRXMaxFrameSizeReply;
        }

        /// <summary>
        /// This overload fills only deviceAddress and packet, leaving the request's other fields at
        /// their defaults.
        /// </summary>
        public async Task<SendCommandReply> SendCommand(ulong deviceAddress, Packet packet)
        {
            var msg = new SendCommandRequest()
            {
                deviceAddress = deviceAddress,
                packet = packet,
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<SendCommandRequest>(msg);

            return await tcs.Task as SendCommandReply;
        }

        /// <summary>
        /// This overload fills gattServiceEndpointType and buffer instead of packet; the reply type
        /// is the same as in the other overload.
        /// </summary>
        public async Task<SendCommandReply> SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] buffer)
        {
            var msg = new SendCommandRequest()
            {
                deviceAddress = deviceAddress,
                gattServiceEndpointType = gattServiceEndpointType,
                buffer = buffer
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<SendCommandRequest>(msg);

            return await tcs.Task as SendCommandReply;
        }

        public async Task<SendStatusReply> SendStatus(ulong deviceAddress, byte[] buffer)
        {
            var msg = new SendStatusRequest()
            {
                deviceAddress = deviceAddress,
                buffer = buffer
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<SendStatusRequest>(msg);

            return await tcs.Task as SendStatusReply;
        }

        public async Task<AvailableDevicesReply> GetAvailableDevices(bool showPairedDevices)
        {
            var msg = new AvailableDevicesRequest()
            {
                showPairedDevices = showPairedDevices
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<AvailableDevicesRequest>(msg);

            return await tcs.Task as AvailableDevicesReply;
        }

        public async Task<ShowPairedDevicesReply> ShowPairedDevices(bool showPairedDevices)
        {
            var msg = new ShowPairedDevicesRequest()
            {
                showPairedDevices = showPairedDevices
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<ShowPairedDevicesRequest>(msg);

            return await tcs.Task as ShowPairedDevicesReply;
        }

        public async Task<GetPairedDevicesReply> GetPairedDevices()
        {
            var msg = new GetPairedDevicesRequest();

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<GetPairedDevicesRequest>(msg);

            return await tcs.Task as GetPairedDevicesReply;
        }

        /// <summary>
        /// Follows the same pattern, adding debug logs of the request id before sending and of the
        /// reply's fields after it arrives.
        /// </summary>
        public async Task<IsBluetoothLowEnergySupportedReply> IsBluetoothLowEnergySupported()
        {
            var msg = new IsBluetoothLowEnergySupportedRequest();
            Logger.Debug($"IsBluetoothLowEnergySupported contextId {msg.ContextId}");

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<IsBluetoothLowEnergySupportedRequest>(msg);

            var ret = await tcs.Task as IsBluetoothLowEnergySupportedReply;

            Logger.Debug($"IsBluetoothLowEnergySupported contextId {ret.ContextId} isSupported {ret.IsSupported}");

            return ret;
        }

        public async Task<GetBluetoothAdapterAddressReply> GetBluetoothAdapterAddress()
        {
            var msg = new GetBluetoothAdapterAddressRequest();

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<GetBluetoothAdapterAddressRequest>(msg);

            return await tcs.Task as GetBluetoothAdapterAddressReply;
        }

        public async Task<ResetAdapterStatusReply> ResetAdapterStatus()
        {
            var msg = new ResetAdapterStatusRequest();

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<ResetAdapterStatusRequest>(msg);

            return await tcs.Task as ResetAdapterStatusReply;
        }

        /// <summary>
        /// Logs the request id before sending and the reply's bluetoothState once InterpretLoop has
        /// completed the task.
        /// </summary>
        public async Task<GetBluetoothStateReply> GetBluetoothStateAsync()
        {
            var msg = new GetBluetoothStateRequest();
            Logger.Debug($"GetBluetoothStateAsync contextId {msg.ContextId}");

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<GetBluetoothStateRequest>(msg);

            var ret = await tcs.Task as GetBluetoothStateReply;

            Logger.Debug($"GetBluetoothStateAsync contextId {ret.ContextId} bluetoothState {ret.bluetoothState}");

            return ret;
        }

        public async Task<ChangeBluetoothStateReply> ChangeBluetoothStateAsync(bool bluetoothState)
        {
            var msg = new ChangeBluetoothStateRequest()
            {
                bluetoothState = bluetoothState
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<ChangeBluetoothStateRequest>(msg);

            return await tcs.Task as ChangeBluetoothStateReply;
        }

        public async Task<EnableMessagingReply> EnableMessaging(bool enable)
        {
            var msg = new EnableMessagingRequest()
            {
                enable = enable
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<EnableMessagingRequest>(msg);

            return await tcs.Task as EnableMessagingReply;
        }

        public async Task<IsScanningReply> IsScanning()
        {
            var msg = new IsScanningRequest();

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<IsScanningRequest>(msg);

            return await tcs.Task as IsScanningReply;
        }

        public async Task<StartScanReply> StartScanning(bool showPairedDevices, bool clear)
        {
            var msg = new StartScanRequest()
            {
                ShowPairedDevices = showPairedDevices,
                Clear = clear,
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<StartScanRequest>(msg);

            return await tcs.Task as StartScanReply;
        }

        public async Task<StopScanReply> StopScanning()
        {
            var msg = new StopScanRequest();

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<StopScanRequest>(msg);

            return await tcs.Task as StopScanReply;
        }

        /// <summary>
        /// The optional flags default to false; all five arguments are copied unchanged into the
        /// ConnectRequest.
        /// </summary>
        public async Task<ConnectReply> ConnectToDevice(ulong deviceAddress, int maxWaitTimeSeconds, bool reconnect, bool failOnSkipScan = false, bool sendDiscoveryMessage = false)
        {
            var msg = new ConnectRequest()
            {
                deviceAddress = deviceAddress,
                maxWaitTimeSeconds = maxWaitTimeSeconds,
                reconnect = reconnect,
                failOnSkipScan = failOnSkipScan,
                sendDiscoveryMessage = sendDiscoveryMessage
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<ConnectRequest>(msg);

            return await tcs.Task as ConnectReply;
        }

        public async Task<IsConnectedReply> IsConnected(ulong deviceAddress)
        {
            var msg = new IsConnectedRequest()
            {
                deviceAddress = deviceAddress
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<IsConnectedRequest>(msg);

            return await tcs.Task as IsConnectedReply;
        }

        public async Task<IsDeviceConnectingReply> IsDeviceConnecting(ulong deviceAddress)
        {
            var msg = new IsDeviceConnectingRequest()
            {
                deviceAddress = deviceAddress
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<IsDeviceConnectingRequest>(msg);

            return await tcs.Task as IsDeviceConnectingReply;
        }

        public async Task<IsDeviceConnectedReply> IsDeviceConnected(ulong deviceAddress)
        {
            var msg = new IsDeviceConnectedRequest()
            {
                deviceAddress = deviceAddress
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<IsDeviceConnectedRequest>(msg);

            return await tcs.Task as IsDeviceConnectedReply;
        }

        public async Task<DisconnectReply> DisconnectDevice(ulong deviceAddress)
        {
            var msg = new DisconnectRequest()
            {
                deviceAddress = deviceAddress
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<DisconnectRequest>(msg);

            return await tcs.Task as DisconnectReply;
        }

        public async Task<GetConnectedDeviceInfoReply> GetConnectedDeviceInfo(ulong deviceAddress)
        {
            var msg = new GetConnectedDeviceInfoRequest()
            {
                deviceAddress = deviceAddress
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<GetConnectedDeviceInfoRequest>(msg);

            return await tcs.Task as GetConnectedDeviceInfoReply;
        }

        public async Task<UnpairDeviceReply> UnpairDevice(ulong deviceAddress)
        {
            var msg = new UnpairDeviceRequest()
            {
                deviceAddress = deviceAddress
            };

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<UnpairDeviceRequest>(msg);

            return await tcs.Task as UnpairDeviceReply;
        }

        /// <summary>
        /// Sends an empty request; the awaited task completes only when InterpretLoop sees a reply
        /// carrying this request's ContextId.
        /// </summary>
        public async Task<GetDevicesForServiceUUIDReply> GetDevicesForServiceUUID()
        {
            var msg = new GetDevicesForServiceUUIDRequest();

            var tcs = new TaskCompletionSource<VirtualChannelMessageBase>();
            _taskLookup.TryAdd(msg.ContextId, tcs);

            WriteMessage<GetDevicesForServiceUUIDRequest>(msg);

            return await tcs.Task as GetDevicesForServiceUUIDReply;
        }
    }
}
