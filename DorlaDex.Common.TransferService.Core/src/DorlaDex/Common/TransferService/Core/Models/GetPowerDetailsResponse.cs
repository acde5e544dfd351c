/*
 * MessageBase reply decoded by MsgPack. It has an integer Status at index 2, seven integer Pressed
 * flags at indexes 3 to 9 and BatVolt at index 10. It has only a parameterless constructor, with
 * no overload that takes an existing base.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class GetPowerDetailsResponse : MessageBase
    {
        [MessagePackMember(2)]
        public int Status { get; set; }
        [MessagePackMember(3)]
        public int PowerOkPressed { get; set; }
        [MessagePackMember(4)]
        public int DCOkPressed { get; set; }
        [MessagePackMember(5)]
        public int ChgOkPressed { get; set; }
        [MessagePackMember(6)]
        public int PoePGPressed { get; set; }
        [MessagePackMember(7)]
        public int PGood3v3Pressed { get; set; }
        [MessagePackMember(8)]
        public int PGoodCorePressed { get; set; }
        [MessagePackMember(9)]
        public int PGoodDDRPressed { get; set; }
        [MessagePackMember(10)]
        public int BatVolt { get; set; }

        public GetPowerDetailsResponse() { }
    }
}
