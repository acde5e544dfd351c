/*
 * Field-less request tagged PingRequest; only the base type, context id and Success travel.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class PingRequest : VirtualChannelMessageBase
    {
        public PingRequest()
            :base(Enum.MessageType.PingRequest)
        {
        }
    }
}
