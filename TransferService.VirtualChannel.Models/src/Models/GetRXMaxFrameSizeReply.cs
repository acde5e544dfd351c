/*
 * Reply tagged GetRXMaxFrameSizeReply whose single int OverrideRXMTULength answers the
 * receive-side query; it reads 0 unless set.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetRXMaxFrameSizeReply : VirtualChannelMessageBase
    {
        public GetRXMaxFrameSizeReply()
            : base(Enum.MessageType.GetRXMaxFrameSizeReply)
        {
        }


        public int OverrideRXMTULength { get; set; }

    }
}
