using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Power Details Acknowledgement: the card's battery and charger readings, stamped with a
    /// millisecond time split into two 32-bit halves.
    /// </summary>
    public class RequestPowerDetailsAck : MessageBase
    {
        [MessagePackMember(2)]
        public uint TimestampHigh { get; set; }

        [MessagePackMember(3)]
        public uint TimestampLow { get; set; }

        [MessagePackMember(4)]
        public int MV { get; set; }

        [MessagePackMember(5)]
        public int MA { get; set; }

        [MessagePackMember(6)]
        public int Soc { get; set; }

        [MessagePackMember(7)]
        public int UserSoc { get; set; }

        [MessagePackMember(8)]
        public int Temperature { get; set; }

        [MessagePackMember(9)]
        public int Charge { get; set; }

        [MessagePackMember(10)]
        public bool IsCharging { get; set; }

        [MessagePackMember(11)]
        public bool IsBatteryLow { get; set; }

        [MessagePackMember(12)]
        public bool IsPowerOn { get; set; }
    }
}
