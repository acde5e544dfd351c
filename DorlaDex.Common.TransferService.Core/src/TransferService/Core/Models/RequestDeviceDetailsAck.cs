using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Device Details Acknowledgement: the card's identifiers, stamped with a millisecond time
    /// split into two 32-bit halves.
    /// </summary>
    public class RequestDeviceDetailsAck : MessageBase
    {
        [MessagePackMember(2)]
        public uint TimestampHigh { get; set; }

        [MessagePackMember(3)]
        public uint TimestampLow { get; set; }

        [MessagePackMember(4)]
        public string TerminalId { get; set; }

        [MessagePackMember(5)]
        public string BleId { get; set; }

        [MessagePackMember(6)]
        public string PcbId { get; set; }
    }
}
