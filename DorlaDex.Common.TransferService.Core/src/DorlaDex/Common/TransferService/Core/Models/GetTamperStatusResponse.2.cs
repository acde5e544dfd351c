/*
 * MessageBase reply with an integer Status at MsgPack index 2 and an integer TamperStatus at index
 * 3.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class GetTamperStatusResponse : MessageBase
    {
        [MessagePackMember(2)]
        public int Status { get; set; }
        [MessagePackMember(3)]
        public int TamperStatus { get; set; }

        public GetTamperStatusResponse() { }
    }
}
