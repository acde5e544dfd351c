/*
 * Request tagged EnableMessagingRequest with one enable bool, so a single message type serves both
 * switching on and off.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class EnableMessagingRequest : VirtualChannelMessageBase
    {
        public EnableMessagingRequest()
            : base(Enum.MessageType.EnableMessagingRequest)
        {
        }

        public bool enable { get; set; }
    }
}
