/*
 * Reply tagged ConnectReply whose Connected bool sits beside the inherited Success flag.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ConnectReply : VirtualChannelMessageBase
    {
        public ConnectReply()
            : base(Enum.MessageType.ConnectReply)
        {
        }

        public bool Connected { get; set; }
    }
}
