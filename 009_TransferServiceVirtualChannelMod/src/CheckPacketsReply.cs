using System;
using System.Collections.Generic;

namespace TransferService.VirtualChannel.Models.Models
{
    /// <summary>
    /// Carries the link state together with the packets gathered for the device.
    /// </summary>
    [Serializable]
    public class CheckPacketsReply : VirtualChannelMessageBase
    {
        public CheckPacketsReply()
            :base(Enum.MessageType.CheckPacketsReply)
        {
        }
        public bool connected { get; set; }
        /// <summary>
        /// Null until the sender fills it in; an empty list means nothing new.
        /// </summary>
        public List<DevicePacket> packets { get; set; }
    }
}
