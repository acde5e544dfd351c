/*
 * Request tagged DisconnectRequest naming the device by deviceAddress; it also gets a new context
 * id.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class DisconnectRequest : VirtualChannelMessageBase
    {
        public DisconnectRequest()
            : base(Enum.MessageType.DisconnectRequest)
        {

        }
        public ulong deviceAddress { get; set; }
    }
}
