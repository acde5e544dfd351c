/*
 * The transport-independent half of an ITransferService. A transport (Bluetooth LE) supplies the
 * device calls and the raw byte sends; this base frames a message into a Packet and sends it frame
 * by frame, reassembles the frames a device sends back into a packet, checks its CRC and answers
 * it with a PacketStatus, and resends the frames a device reports missing.
 *
 * A packet travels as a start frame (frame id 0) holding the 7-byte ControlFrameHeader (endpoint,
 * payload length, CRC32 of the payload), then data frames 1..n, each a 2-byte frame header (frame
 * id, packet id) and up to the device's frame size less those 2 bytes of payload. A Packet holds
 * the header and the data frames; the start frame is made from the header when it is sent.
 */
using System.Collections.Concurrent;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Interfaces;
using DorlaDex.Common.TransferService.Core.Models;
using DorlaDex.Common.Utilities;
using TransferService.Core.Interfaces;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core
{
    public abstract class TransferServiceBase : ITransferService
    {
        /// <summary>
        /// How often a device whose connection is maintained gets a keep-alive.
        /// </summary>
        private const int KeepAliveIntervalMs = 5000;

        protected ILogger Logger;
        protected IServiceConfig serviceConfig;

        private static short lastPacketId;
        private readonly object packetLock = new object();
        private readonly Dictionary<ulong, Packet> receivingPackets = new Dictionary<ulong, Packet>();
        private readonly Dictionary<(ulong Address, short PacketId), Packet> sentPackets = new Dictionary<(ulong Address, short PacketId), Packet>();
        private readonly ConcurrentDictionary<ulong, SemaphoreSlim> sendLocks = new ConcurrentDictionary<ulong, SemaphoreSlim>();
        private readonly Timer keepAliveTimer;
        private bool missingFrameTest;
        private bool messagingEnabled = true;

        public event DeviceNotificationHandler DeviceNotification;
        public event PacketNotificationHandler PacketNotification;
        public event StatusNotificationHandler StatusNotification;
        public event JsonNotificationHandler JsonNotification;
        public event APDUNotificationHandler APDUNotification;
        public event PacketErrorNotificationHandler PacketErrorNotification;
        public event BRIRETORelayRejectedHandler BRIRETORelayRejected;

        public abstract bool IsActive { get; set; }
        public bool ForceCheckPackets { get; set; }
        public bool WebServiceAvailable { get; set; }
        public bool FIDO2TransactionStarted { get; set; }
        public bool FIDO2AwaitingUserGesture { get; set; }

        protected TransferServiceBase(ILogger logger, IServiceConfig serviceConfig)
        {
            this.Logger = logger;
            this.serviceConfig = serviceConfig;
            keepAliveTimer = new Timer(_ => KeepAlive(), null, KeepAliveIntervalMs, KeepAliveIntervalMs);
        }

        #region Transport members

        public abstract IDevice GetDeviceFromAddress(ulong deviceAddress);
        public abstract DeviceInfo GetDeviceInfoFromAddress(ulong deviceAddress);
        public abstract Task<string> GetIdFromAddress(ulong address);
        public abstract Task<bool> IsAdapterSupported();
        public abstract Task<string> GetBluetoothAdapterAddress();
        public abstract void ResetAdapterStatus();
        public abstract Task<bool> GetAdapterStatus();
        public abstract Task EnableAdapter();
        public abstract Task DisableAdapter();
        public abstract bool IsScanning();
        public abstract Task<bool> StartScanning(bool clear = false);
        public abstract Task StopScanning();
        public abstract Task<bool> AcquireScan(string owner, bool clear = false);
        public abstract Task ReleaseScan(string owner);
        public abstract Task SuppressScan(string reason);
        public abstract Task ResumeScan(string reason);
        public abstract Task RestartScan(string reason);
        public abstract Task<byte[]> ReadDeviceStatusRegister(ulong deviceAddress);
        public abstract bool IsWatching();
        public abstract Task StartWatcher(bool clear = false);
        public abstract Task StopWatcher();
        public abstract List<DeviceInfo> GetDeviceWatcherDevices();
        public abstract Task<bool> ConnectToDevice(ConnectionSettings connectionSettings);
        public abstract bool IsDeviceConnecting(ulong deviceAddress);
        public abstract Task<bool> IsDeviceConnected(ulong deviceAddress);
        public abstract Task<bool> IsDevicePresent(ulong deviceAddress);
        public abstract Task<DeviceInfo> GetConnectedDeviceInfo(ulong bluetoothAddress);
        public abstract Task<bool> UnpairDevice(ulong deviceAddress);
        public abstract bool DisconnectDevice(ulong deviceAddress);
        public abstract Task<List<DeviceInfo>> GetAvailableDevices(bool showPairedDevices);
        public abstract Task ShowPairedDevices(bool showPairedDevices);
        public abstract Task<List<DeviceInfo>> GetPairedDevices();
        public abstract CommsType GetCommsType();
        public abstract int GetTXMaxFrameSize();
        public abstract int GetRXMaxFrameSize();
        public abstract bool IsMaintainConnection(ulong deviceAddress);
        public abstract Task SendCommand(ulong deviceAddress, GattServiceEndpointType gattServiceEndpointType, byte[] packet);
        public abstract Task SendStatus(ulong deviceAddress, byte[] buffer);
        public abstract Task<List<DeviceInfo>> GetDevicesForServiceUUID();

        /// <summary>
        /// Called every few seconds for each device whose connection is to be maintained.
        /// </summary>
        protected abstract void SendKeepAlivePayload(ulong deviceAddress);

        #endregion

        public bool IsConnected(ulong deviceAddress)
        {
            return GetDeviceFromAddress(deviceAddress)?.IsConnected() ?? false;
        }

        /// <summary>
        /// While messaging is off, received packets are still answered with their status but are
        /// not passed on.
        /// </summary>
        public void EnableMessaging(bool enable)
        {
            messagingEnabled = enable;
        }

        public CommsType GetAvailableDevicesCommsType()
        {
            return GetCommsType();
        }

        public List<ushort> GetCommandHistory(ulong deviceAddress)
        {
            return GetDeviceFromAddress(deviceAddress)?.GetCommandHistory() ?? new List<ushort>();
        }

        #region Packets

        public Packet GetPacket(DeviceEndpointType endpointType, byte[] buffer, bool validCRC = true)
        {
            lock (packetLock)
            {
                // Packet ids travel in one byte and 0 is never used.
                lastPacketId = (short)(lastPacketId % 255 + 1);
                return GetPacket(endpointType, lastPacketId, buffer, validCRC);
            }
        }

        /// <summary>
        /// With validCRC false the header carries a wrong CRC, so the device refuses the packet.
        /// </summary>
        public Packet GetPacket(DeviceEndpointType endpointType, short packetId, byte[] buffer, bool validCRC = true)
        {
            return FramePacket(endpointType, packetId, buffer, GetTXMaxFrameSize() - Frame.FrameHeaderLength, validCRC);
        }

        /// <summary>
        /// The header of a payload and its data frames of frameDataLength bytes, numbered from 1.
        /// </summary>
        public static Packet FramePacket(DeviceEndpointType endpointType, short packetId, byte[] buffer, int frameDataLength, bool validCRC = true)
        {
            var crc = Utils.CalcCRC(buffer);
            var controlFrameHeader = new ControlFrameHeader
            {
                EndpointType = endpointType,
                PacketLength = (short)buffer.Length,
                PacketCRC32 = validCRC ? crc : ~crc
            };

            var packet = new Packet { PacketId = packetId, ControlFrameHeader = controlFrameHeader, ListFrames = new List<Frame>() };
            for (var offset = 0; offset < buffer.Length; offset += frameDataLength)
            {
                packet.ListFrames.Add(new Frame
                {
                    FrameId = (short)(packet.ListFrames.Count + 1),
                    PacketId = packetId,
                    FrameData = buffer.Skip(offset).Take(frameDataLength).ToArray()
                });
            }

            return packet;
        }

        /// <summary>
        /// Adds a received data frame to its packet. Null while frames are still due; once the
        /// last frame is in, the packet's status: Incomplete with the missing frames that fit its
        /// bitmap, or Complete or ErrorChecksum with the payload.
        /// </summary>
        public static PacketStatus AddFrame(Packet packet, Frame frame, int frameDataLength, out byte[] payload)
        {
            payload = null;
            packet.ListFrames.RemoveAll(x => x.FrameId == frame.FrameId);
            packet.ListFrames.Add(frame);

            // Every data frame but the last holds the receiver's frame size, which gives the number of frames.
            var frameCount = (packet.ControlFrameHeader.PacketLength + frameDataLength - 1) / frameDataLength;
            if (frame.FrameId < frameCount && packet.ListFrames.Count < frameCount)
            {
                return null;
            }

            var status = new PacketStatus { PacketId = packet.PacketId };
            var missingFrameIds = Enumerable.Range(1, frameCount).Where(id => packet.ListFrames.All(x => x.FrameId != id)).ToList();
            if (missingFrameIds.Any())
            {
                status.Status = PacketStatusType.Incomplete;
                status.BitmapData = new byte[8];
                missingFrameIds.Where(id => id <= status.BitmapData.Length * 8).ToList().ForEach(id => AsBitmap.SetBit(status.BitmapData, 0, id));
            }
            else
            {
                payload = packet.ListFrames.OrderBy(x => x.FrameId).SelectMany(x => x.FrameData).Take(packet.ControlFrameHeader.PacketLength).ToArray();
                status.Status = Utils.CalcCRC(payload) == packet.ControlFrameHeader.PacketCRC32 ? PacketStatusType.Complete : PacketStatusType.ErrorChecksum;
            }

            return status;
        }

        public async Task SendCommand(ulong deviceAddress, byte[] packet)
        {
            await SendCommand(deviceAddress, GattServiceEndpointType.Lantario, packet);
        }

        /// <summary>
        /// Sends the frames in order, one packet's frames at a time per device, and keeps the
        /// packet until the device reports its final status, so missing frames can be sent again.
        /// </summary>
        public async Task SendCommand(ulong deviceAddress, Packet packet)
        {
            bool skipFrame;
            lock (packetLock)
            {
                sentPackets[(deviceAddress, packet.PacketId)] = packet;
                skipFrame = missingFrameTest;
                missingFrameTest = false;
            }

            var startFrame = new Frame { FrameId = 0, PacketId = packet.PacketId, FrameData = packet.ControlFrameHeader.Pack() };
            var frames = packet.ListFrames.OrderBy(x => x.FrameId).Prepend(startFrame).ToList();
            if (skipFrame)
            {
                Logger?.Debug($"Missing frame test: frame 1 of packet {packet.PacketId} not sent");
                frames.RemoveAll(x => x.FrameId == 1);
            }

            await SendFrames(deviceAddress, frames);
        }

        private async Task SendFrames(ulong deviceAddress, List<Frame> frames)
        {
            var sendLock = sendLocks.GetOrAdd(deviceAddress, _ => new SemaphoreSlim(1));
            await sendLock.WaitAsync();
            try
            {
                foreach (var frame in frames)
                {
                    await SendCommand(deviceAddress, GattServiceEndpointType.Lantario, frame.Pack());
                }
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>
        /// The next packet sent leaves out its first data frame, so the device reports it missing
        /// and the resend path runs.
        /// </summary>
        public void RequestMissingFrameTest()
        {
            missingFrameTest = true;
        }

        protected void InvokePacketNotification(ulong deviceAddress)
        {
            PacketNotification?.Invoke(new PacketReceivedArgs { DeviceAddress = deviceAddress });
        }

        private void KeepAlive()
        {
            List<ulong> addresses;
            lock (packetLock)
            {
                addresses = receivingPackets.Keys.Union(sentPackets.Keys.Select(x => x.Address)).ToList();
            }

            foreach (var deviceAddress in addresses.Where(IsMaintainConnection))
            {
                SendKeepAlivePayload(deviceAddress);
            }
        }

        /// <summary>
        /// Every device notification is passed on; received data frames and statuses are handled
        /// first.
        /// </summary>
        protected void OnDeviceNotification(NotificationArgs e)
        {
            try
            {
                if (e.NotificationType == NotificationType.DataReceived && e.Data?.Length >= Frame.FrameHeaderLength)
                {
                    OnFrameReceived(e.DeviceAddress, new Frame(e.Data));
                }
                else if (e.NotificationType == NotificationType.StatusReceived && e.Data?.Length >= 2)
                {
                    OnStatusReceived(new PacketStatus(e.DeviceAddress, e.Data));
                }
            }
            catch (Exception ex)
            {
                Logger?.Error(ex);
            }

            DeviceNotification?.Invoke(e);
        }

        private void OnFrameReceived(ulong deviceAddress, Frame frame)
        {
            Packet packet;
            byte[] payload = null;
            PacketStatus status;
            lock (packetLock)
            {
                if (frame.FrameId == 0)
                {
                    receivingPackets[deviceAddress] = new Packet { PacketId = frame.PacketId, ControlFrameHeader = new ControlFrameHeader(frame.FrameData), ListFrames = new List<Frame>() };
                    return;
                }

                if (!receivingPackets.TryGetValue(deviceAddress, out packet) || packet.PacketId != frame.PacketId)
                {
                    packet = null;
                    status = new PacketStatus { PacketId = frame.PacketId, Status = PacketStatusType.ErrorNoStartFrame };
                }
                else
                {
                    status = AddFrame(packet, frame, GetRXMaxFrameSize() - Frame.FrameHeaderLength, out payload);
                    if (status == null)
                    {
                        return;
                    }

                    if (status.Status != PacketStatusType.Incomplete)
                    {
                        receivingPackets.Remove(deviceAddress);
                    }
                }
            }

            Logger?.Debug($"Packet {status.PacketId} from {deviceAddress:X12}: {status.Status}");
            _ = SendStatus(deviceAddress, status.Pack());

            if (status.Status == PacketStatusType.Incomplete)
            {
                return;
            }

            var args = new PacketReceivedArgs { DeviceAddress = deviceAddress, DeviceEndpointType = packet?.ControlFrameHeader.EndpointType, Payload = payload, Packet = packet };
            if (status.Status == PacketStatusType.Complete)
            {
                if (args.DeviceEndpointType == DeviceEndpointType.LantarioFirmwareDownload)
                {
                    OnFirmwareDownloadRequest(deviceAddress, payload);
                }

                if (messagingEnabled)
                {
                    PacketNotification?.Invoke(args);
                }
            }
            else
            {
                PacketErrorNotification?.Invoke(args);
            }
        }

        private void OnStatusReceived(PacketStatus status)
        {
            Packet packet;
            lock (packetLock)
            {
                if (sentPackets.TryGetValue((status.DeviceAddress, status.PacketId), out packet) && status.Status != PacketStatusType.Incomplete)
                {
                    sentPackets.Remove((status.DeviceAddress, status.PacketId));
                }
            }

            StatusNotification?.Invoke(new StatusReceivedArgs { DeviceAddress = status.DeviceAddress, PacketStatus = status, Packet = packet });

            if (packet != null && status.Status == PacketStatusType.Incomplete)
            {
                _ = ResendFrames(status.DeviceAddress, packet, status.GetMissingFrameIds());
            }
        }

        private async Task ResendFrames(ulong deviceAddress, Packet packet, List<int> frameIds)
        {
            Logger?.Debug($"Resending frames {string.Join(",", frameIds)} of packet {packet.PacketId}");
            await SendFrames(deviceAddress, packet.ListFrames.Where(x => frameIds.Contains(x.FrameId)).ToList());
        }

        #endregion

        #region Firmware download

        /// <summary>
        /// Keeps the file on the device and sends the download start with its size on the
        /// firmware download endpoint; each chunk the device then asks for is sent to it.
        /// </summary>
        public void SendCommandFirmwareDownload(ulong deviceAddress, byte[] fileBuffer)
        {
            var device = GetDeviceFromAddress(deviceAddress);
            if (device == null)
            {
                Logger?.Debug("Not connected to any device");
                return;
            }

            device.FirmwareDownloadFileBuffer = fileBuffer;
            var packet = GetPacket(DeviceEndpointType.LantarioFirmwareDownload, FirmwareDownloadMessage.CreateFirmwareDownloadInit(fileBuffer.Length, new byte[0]));
            SendCommand(deviceAddress, packet).Wait();
        }

        public Task SendCommandFirmwareDownload(ulong deviceAddress, string fileName)
        {
            SendCommandFirmwareDownload(deviceAddress, File.ReadAllBytes(fileName));
            return Task.CompletedTask;
        }

        private void OnFirmwareDownloadRequest(ulong deviceAddress, byte[] payload)
        {
            var request = MessageBaseHelper.UnpackMessage<FirmwareDownload>(payload);
            var fileBuffer = GetDeviceFromAddress(deviceAddress)?.FirmwareDownloadFileBuffer;
            if (request?.MessageType != (int)FirmwareDownloadCommandType.RequestChunk || fileBuffer == null)
            {
                return;
            }

            var chunk = fileBuffer.Skip(request.ByteOffset).Take(request.ByteLength).ToArray();
            _ = SendCommand(deviceAddress, GetPacket(DeviceEndpointType.LantarioFirmwareDownload, FirmwareDownloadMessage.CreateFirmwareDownload(FirmwareDownloadCommandType.SendChunk, request.ByteOffset, chunk)));
        }

        public double GetFirmwareDownloadFileSize(ulong deviceAddress)
        {
            return GetDeviceFromAddress(deviceAddress)?.FirmwareDownloadFileBuffer?.Length ?? 0;
        }

        #endregion

        /// <summary>
        /// No REST endpoint stands behind a device transport; these complete without sending.
        /// </summary>
        public virtual Task SendCommand<Y>(string command, RestApiType type)
        {
            return Task.CompletedTask;
        }

        public virtual Task SendCommand<X, Y>(X request, string command)
        {
            return Task.CompletedTask;
        }

        public void StartTransaction()
        {
        }

        public void StopTransaction()
        {
        }
    }
}
