/*
 * Reply tagged IsConnectedReply with one isConnected bool, false by default until the sender
 * assigns it.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class IsConnectedReply : VirtualChannelMessageBase
    {
        public IsConnectedReply()
            :base(Enum.MessageType.IsConnectedReply)
        {
        }
        public bool isConnected { get; set; }
    }
}
