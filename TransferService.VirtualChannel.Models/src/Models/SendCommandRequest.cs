/*
 * Request tagged SendCommandRequest that targets a device by deviceAddress and a GATT service
 * endpoint type, and can carry a raw byte buffer, a Core Packet, or both, since nothing here
 * requires either.
 */
using System;
using DorlaDex.Common.TransferService.Core.Enum;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class SendCommandRequest : VirtualChannelMessageBase
    {
        public SendCommandRequest()
            :base(Enum.MessageType.SendCommandRequest)
        {
        }
        public ulong deviceAddress { get; set; }
        public GattServiceEndpointType gattServiceEndpointType { get; set; }
        public byte[] buffer { get; set; }
        public DorlaDex.Common.TransferService.Core.Models.Packet packet { get; set; }
        
    }
}
