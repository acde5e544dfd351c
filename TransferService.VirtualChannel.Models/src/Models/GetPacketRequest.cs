/*
 * Request tagged GetPacketRequest sending a raw byte buffer with its endpoint type and a validCRC
 * flag; its counterpart GetPacketReply returns one Packet.
 */
using System;
using DorlaDex.Common.TransferService.Core.Enum;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetPacketRequest : VirtualChannelMessageBase
    {
        public GetPacketRequest()
            :base(Enum.MessageType.GetPacketRequest)
        {
        }
        public DeviceEndpointType endpointType { get; set; }
        public byte[] buffer { get; set; }
        public bool validCRC { get; set; }
    }
}
