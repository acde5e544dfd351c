/*
 * MessageBase reply with an integer Status at MsgPack index 2 and the USB status as a string at
 * index 3.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class GetUSBATestDetailsResponse : MessageBase
    {
        [MessagePackMember(2)]
        public int Status { get; set; }
        [MessagePackMember(3)]
        public string USBStatus { get; set; }

        public GetUSBATestDetailsResponse() { }
    }
}
