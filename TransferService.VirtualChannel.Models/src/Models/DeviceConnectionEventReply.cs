/*
 * Reply tagged DeviceConnectionEventReply holding one Connected bool; construction also takes the
 * next shared context id.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class DeviceConnectionEventReply : VirtualChannelMessageBase
    {
        public DeviceConnectionEventReply()
            : base(Enum.MessageType.DeviceConnectionEventReply)
        {
        }

        public bool Connected { get; set; }

    }
}
