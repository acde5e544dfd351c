/*
 * Request tagged SendStatusRequest with a deviceAddress and a raw byte buffer; unlike
 * SendCommandRequest it has no endpoint type or Packet.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class SendStatusRequest : VirtualChannelMessageBase
    {
        public SendStatusRequest()
            : base(Enum.MessageType.SendStatusRequest)
        {
        }
        public ulong deviceAddress { get; set; }


        public byte[] buffer { get; set; }

    }
}
