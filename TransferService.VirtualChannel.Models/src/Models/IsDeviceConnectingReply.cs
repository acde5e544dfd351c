/*
 * Reply tagged IsDeviceConnectingReply with one isDeviceConnecting bool, which stays false unless
 * the sender sets it true.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class IsDeviceConnectingReply : VirtualChannelMessageBase
    {
        public IsDeviceConnectingReply()
            : base(Enum.MessageType.IsDeviceConnectingReply)
        {
        }

        public bool isDeviceConnecting { get; set; }
    }
}
