/*
 * Reply tagged GetCommandHistoryReply returning a list of 16-bit command values; the list stays
 * null until a sender sets it.
 */
using System;
using System.Collections.Generic;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetCommandHistoryReply : VirtualChannelMessageBase
    {
        public GetCommandHistoryReply()
            : base(Enum.MessageType.GetCommandHistoryReply)
        {
        }

        public List<ushort> CommandHistory { get; set; }

    }
}
