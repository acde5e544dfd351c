/*
 * Field-less request tagged GetRXMaxFrameSizeRequest; it names no device and carries only base
 * values.
 */
using System;
namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetRXMaxFrameSizeRequest : VirtualChannelMessageBase
    {
        public GetRXMaxFrameSizeRequest()
            : base(Enum.MessageType.GetRXMaxFrameSizeRequest)
        {
        }

    }
}
