/*
 * Field-less request tagged GetTXMaxFrameSizeRequest; it names no device and carries only base
 * values.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetTXMaxFrameSizeRequest : VirtualChannelMessageBase
    {
        public GetTXMaxFrameSizeRequest()
            : base(Enum.MessageType.GetTXMaxFrameSizeRequest)
        {
        }

    }
}
