/*
 * Field-less reply tagged EnableMessagingReply; only the base type, context id and Success travel.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class EnableMessagingReply : VirtualChannelMessageBase
    {
        public EnableMessagingReply()
            : base(Enum.MessageType.EnableMessagingReply)
        {
        }

    }
}
