/*
 * Reply tagged GetPacketReply that returns one Core Packet, null until set by whoever builds the
 * reply.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetPacketReply : VirtualChannelMessageBase
    {
        public GetPacketReply()
            :base(Enum.MessageType.GetPacketReply)
        {
        }
        public DorlaDex.Common.TransferService.Core.Models.Packet packet { get; set; }
    }
}
