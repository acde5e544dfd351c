/*
 * MessageBase request adding an integer EnablePOE at MsgPack index 2, which
 * PATesterMessage.CreateGetPowerDetails fills from its argument.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class GetPowerDetailsRequest : MessageBase
    {
        [MessagePackMember(2)]
        public int EnablePOE { get; set; }

        public GetPowerDetailsRequest() { }

        public GetPowerDetailsRequest(MessageBase messageBase) : base(messageBase) { }
    }
}
