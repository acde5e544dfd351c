/*
 * Reply tagged GetTXMaxFrameSizeReply whose single int OverrideTXMTULength answers the
 * transmit-side query; it reads 0 unless set.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetTXMaxFrameSizeReply : VirtualChannelMessageBase
    {
        public GetTXMaxFrameSizeReply()
            : base(Enum.MessageType.GetTXMaxFrameSizeReply)
        {
        }

        public int OverrideTXMTULength { get; set; }
    }
}
