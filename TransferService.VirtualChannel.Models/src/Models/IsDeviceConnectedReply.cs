/*
 * Reply tagged IsDeviceConnectedReply holding one isDeviceConnected bool; it matches
 * IsConnectedReply in shape but has its own type tag.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class IsDeviceConnectedReply : VirtualChannelMessageBase
    {
        public IsDeviceConnectedReply()
            : base(Enum.MessageType.IsDeviceConnectedReply)
        {
        }

        public bool isDeviceConnected { get; set; }
    }
}
