// Stand-in for the Bluetooth LE card itself (a device, not rebuilt): paired and advertising,
// with the GarraNor comms service and its four characteristics. It reassembles the packets the
// host writes frame by frame, answers each with a PacketStatus on the status characteristic, and
// answers the two requests the host's own handlers wait for: the discovery-endpoint request with
// an ack listing its endpoints, and the transaction-state request with an ack carrying its state.
// After a firmware download start it asks the host for the file chunk by chunk and keeps it.
// Its address and name come from the settings STANDIN_CARD_ADDRESS (hex) and STANDIN_CARD_NAME.
using DorlaDex.Common.TransferService.Core;
using DorlaDex.Common.TransferService.Core.Consts;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Models;
using MsgPack;
using TransferService.Core.Enum;
using TransferService.Core.Models;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

namespace WindowsRuntime.StandIn
{
    public class StandInCard
    {
        /// <summary>
        /// The frame size of the link both ways: the 23-byte ATT MTU less its 3-byte overhead.
        /// </summary>
        private const int FrameSize = 20;
        private const int FirmwareChunkLength = 128;

        public static readonly Guid ServiceUuid = GattGUID.GarranorCommsService;

        private static readonly StandInCard Shared = new StandInCard();
        private static readonly AsyncLocal<StandInCard> Own = new AsyncLocal<StandInCard>();

        /// <summary>
        /// The card within reach: the one card of the machine, unless the calling flow has one of
        /// its own.
        /// </summary>
        public static StandInCard Current => Own.Value ?? Shared;

        /// <summary>
        /// Gives the calling flow, and all the work it starts, a card of its own, with the same
        /// settings, so that two hosts in one process do not share a card.
        /// </summary>
        public static StandInCard UseOwnCard()
        {
            Own.Value = new StandInCard();
            return Own.Value;
        }

        private readonly object cardLock = new object();
        private List<GattCharacteristic> characteristics = new List<GattCharacteristic>();
        private Packet receiving;
        private Packet lastSent;
        private short lastPacketId;
        private Task notifications = Task.CompletedTask;
        private int connections;
        private MemoryStream firmwareDownload;
        private int firmwareFileSize;

        private StandInCard()
        {
            var address = Environment.GetEnvironmentVariable("STANDIN_CARD_ADDRESS");
            Address = string.IsNullOrEmpty(address) ? 0x2CA02F000001 : Convert.ToUInt64(address, 16);
            Name = Environment.GetEnvironmentVariable("STANDIN_CARD_NAME") ?? "GarraNor 0001";
        }

        public ulong Address { get; }

        public string Name { get; }

        public string DeviceId => $"BluetoothLE#BluetoothLE00:15:5d:00:00:01-{MacAddress.ToLower()}";

        public bool IsPaired { get; set; } = true;

        public bool IsAdvertising { get; set; } = true;

        public short SignalStrength { get; set; } = -55;

        /// <summary>
        /// False: the card takes packets but answers no request.
        /// </summary>
        public bool AnswersRequests { get; set; } = true;

        public bool IsConnected => connections > 0;

        /// <summary>
        /// The state answered to a transaction-state request: Idle while no transaction runs.
        /// </summary>
        public GarraNorAckType TransactionState { get; set; } = GarraNorAckType.Idle;

        /// <summary>
        /// The endpoints listed in the discovery-endpoint ack.
        /// </summary>
        public List<DeviceEndpointType> Endpoints { get; } = new List<DeviceEndpointType> { DeviceEndpointType.Info, DeviceEndpointType.Peripheral, DeviceEndpointType.Credentials };

        /// <summary>
        /// Every complete, CRC-checked payload the card has received, oldest first.
        /// </summary>
        public List<byte[]> ReceivedPayloads { get; } = new List<byte[]>();
        /// <summary>
        /// The last firmware file downloaded whole; null until one is.
        /// </summary>
        public byte[] Firmware { get; private set; }

        internal byte[] StatusRegister => new byte[] { 0, 0 };

        internal event Action ConnectionChanged;

        private string MacAddress => string.Join(":", Address.ToString("X12").Chunk(2).Select(x => new string(x)));

        internal DeviceInformation GetDeviceInformation()
        {
            return new DeviceInformation
            {
                Id = DeviceId,
                Name = Name,
                Pairing = new DeviceInformationPairing(this),
                Properties = new Dictionary<string, object>
                {
                    ["System.Devices.Aep.DeviceAddress"] = MacAddress,
                    ["System.Devices.Aep.SignalStrength"] = (int)SignalStrength,
                    ["System.Devices.Aep.IsConnected"] = IsConnected,
                    ["System.Devices.Aep.Bluetooth.Le.IsConnectable"] = true,
                    ["System.Devices.Aep.IsPaired"] = IsPaired,
                }
            };
        }

        internal List<GattCharacteristic> OpenCharacteristics()
        {
            lock (cardLock)
            {
                characteristics = new List<GattCharacteristic>
                {
                    new GattCharacteristic(this, GattGUID.DataCharacteristicTX, GattCharacteristicProperties.WriteWithoutResponse),
                    new GattCharacteristic(this, GattGUID.StatusCharacteristicRX, GattCharacteristicProperties.Read | GattCharacteristicProperties.Notify),
                    new GattCharacteristic(this, GattGUID.DataCharacteristicRX, GattCharacteristicProperties.Notify),
                    new GattCharacteristic(this, GattGUID.StatusCharacteristicTX, GattCharacteristicProperties.WriteWithoutResponse),
                };
                return characteristics;
            }
        }

        /// <summary>
        /// The link is up while at least one device handle holds it open.
        /// </summary>
        internal void Connect()
        {
            SetConnections(+1);
        }

        internal void Disconnect()
        {
            SetConnections(-1);
        }

        private void SetConnections(int change)
        {
            lock (cardLock)
            {
                var wasConnected = IsConnected;
                connections += change;
                if (IsConnected == wasConnected)
                {
                    return;
                }

                receiving = null;
                lastSent = null;
            }

            ConnectionChanged?.Invoke();
        }

        /// <summary>
        /// A write from the host: a data frame or a status. False when the card is not connected.
        /// </summary>
        internal bool Write(Guid characteristic, byte[] data)
        {
            if (!IsConnected)
            {
                return false;
            }

            if (characteristic == GattGUID.DataCharacteristicTX && data.Length >= Frame.FrameHeaderLength)
            {
                OnFrame(new Frame(data));
            }
            else if (characteristic == GattGUID.StatusCharacteristicTX && data.Length >= 2)
            {
                OnStatus(new PacketStatus(Address, data));
            }

            return true;
        }

        private void OnFrame(Frame frame)
        {
            byte[] payload;
            DeviceEndpointType endpoint;
            lock (cardLock)
            {
                if (frame.FrameId == 0)
                {
                    receiving = new Packet { PacketId = frame.PacketId, ControlFrameHeader = new ControlFrameHeader(frame.FrameData), ListFrames = new List<Frame>() };
                    return;
                }

                if (receiving == null || receiving.PacketId != frame.PacketId)
                {
                    Send(GattGUID.StatusCharacteristicRX, new PacketStatus { PacketId = frame.PacketId, Status = PacketStatusType.ErrorNoStartFrame }.Pack());
                    return;
                }

                var status = TransferServiceBase.AddFrame(receiving, frame, FrameSize - Frame.FrameHeaderLength, out payload);
                if (status == null)
                {
                    return;
                }

                Send(GattGUID.StatusCharacteristicRX, status.Pack());
                endpoint = receiving.ControlFrameHeader.EndpointType;
                if (status.Status == PacketStatusType.Incomplete)
                {
                    return;
                }

                receiving = null;
                if (status.Status != PacketStatusType.Complete)
                {
                    return;
                }

                lock (ReceivedPayloads)
                {
                    ReceivedPayloads.Add(payload);
                }
            }

            var answer = !AnswersRequests ? null : endpoint == DeviceEndpointType.LantarioFirmwareDownload ? AnswerFirmwareDownload(payload) : Answer(payload);
            if (answer != null)
            {
                SendPacket(endpoint, answer);
            }
        }

        private byte[] Answer(byte[] request)
        {
            var header = MessageBaseHelper.UnpackMessage<MessageBase>(request);
            var endpoints = Endpoints.Select(x => new MessagePackObject((int)x));
            switch (header.MessageType)
            {
                case (int)SerenityMessageType.GetDiscoveryEndpoint:
                    return Pack(new[] { new MessagePackObject((int)SerenityMessageType.GetDiscoveryEndpointAck) }.Concat(endpoints));
                case (int)SerenityMessageType.GetDiscoveryEndpointVersion:
                    var version = MessageBaseHelper.UnpackMessage<GetDiscoveryEndpointVersion>(request).Version;
                    return Pack(new[] { new MessagePackObject((int)SerenityMessageType.GetDiscoveryEndpointVersionAck), new MessagePackObject(version) }.Concat(endpoints));
                case (int)SerenityMessageType.GetTransactionState:
                    var transactionState = MessageBaseHelper.UnpackMessage<GetTransactionState>(request);
                    return MessageBaseHelper.PackMessage(new GetTransactionStateAck(transactionState)
                    {
                        MessageType = (int)SerenityMessageType.GetTransactionStateAck,
                        Status = (int)TransactionState
                    });
                default:
                    return null;
            }
        }

        /// <summary>
        /// The download start and each chunk received are answered with a request for the next
        /// chunk, until the whole file is in.
        /// </summary>
        private byte[] AnswerFirmwareDownload(byte[] message)
        {
            switch (MessageBaseHelper.UnpackMessage<MessageBase>(message).MessageType)
            {
                case (int)FirmwareDownloadCommandType.InitDownload:
                    firmwareFileSize = MessageBaseHelper.UnpackMessage<FirmwareDownloadInit>(message).FileSize;
                    firmwareDownload = new MemoryStream();
                    break;
                case (int)FirmwareDownloadCommandType.SendChunk when firmwareDownload != null:
                    var chunk = MessageBaseHelper.UnpackMessage<FirmwareDownload>(message);
                    firmwareDownload.Position = chunk.ByteOffset;
                    firmwareDownload.Write(chunk.FirmwareData);
                    break;
                default:
                    return null;
            }

            if (firmwareDownload.Length >= firmwareFileSize)
            {
                Firmware = firmwareDownload.ToArray();
                firmwareDownload = null;
                return null;
            }

            return MessageBaseHelper.PackMessage(new FirmwareDownload(MessageBaseHelper.CreateMessageBase((ushort)FirmwareDownloadCommandType.RequestChunk, true))
            {
                ByteOffset = (int)firmwareDownload.Length,
                ByteLength = (int)Math.Min(FirmwareChunkLength, firmwareFileSize - firmwareDownload.Length),
                FirmwareData = new byte[0]
            });
        }

        private static byte[] Pack(IEnumerable<MessagePackObject> fields)
        {
            var stream = new MemoryStream();
            Packer.Create(stream).Pack(new MessagePackObject(fields.ToList()));
            return stream.ToArray();
        }

        /// <summary>
        /// Frames a payload the way the host does, in frames of the link's size, and notifies them on the
        /// data characteristic: the card's answers, or a message of its own.
        /// </summary>
        public void SendPacket(DeviceEndpointType endpoint, byte[] payload)
        {
            lock (cardLock)
            {
                lastPacketId = (short)(lastPacketId % 255 + 1);
                lastSent = TransferServiceBase.FramePacket(endpoint, lastPacketId, payload, FrameSize - Frame.FrameHeaderLength);
                Send(GattGUID.DataCharacteristicRX, new Frame { FrameId = 0, PacketId = lastPacketId, FrameData = lastSent.ControlFrameHeader.Pack() }.Pack());
                lastSent.ListFrames.ForEach(x => Send(GattGUID.DataCharacteristicRX, x.Pack()));
            }
        }

        /// <summary>
        /// The host's answer to a packet the card sent: missing frames are sent again.
        /// </summary>
        private void OnStatus(PacketStatus status)
        {
            lock (cardLock)
            {
                if (lastSent != null && lastSent.PacketId == status.PacketId && status.Status == PacketStatusType.Incomplete)
                {
                    var missing = status.GetMissingFrameIds();
                    lastSent.ListFrames.Where(x => missing.Contains(x.FrameId)).ToList().ForEach(x => Send(GattGUID.DataCharacteristicRX, x.Pack()));
                }
            }
        }

        /// <summary>
        /// Notifications go out in order, each after the write that caused it has returned.
        /// </summary>
        private void Send(Guid characteristic, byte[] value)
        {
            lock (cardLock)
            {
                var target = characteristics.FirstOrDefault(x => x.Uuid == characteristic);
                notifications = notifications.ContinueWith(_ =>
                {
                    if (IsConnected)
                    {
                        target?.Notify(value);
                    }
                });
            }
        }
    }
}
