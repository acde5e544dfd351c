/*
 * MessageBase reply holding only an integer Status at MsgPack index 2.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class PATesterMessageResponse : MessageBase
    {
        [MessagePackMember(2)]
        public int Status { get; set; }
        public PATesterMessageResponse() { }
    }
}
