/*
 * Field-less reply tagged ResetAdapterStatusReply; the inherited Success flag is its only result.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ResetAdapterStatusReply : VirtualChannelMessageBase
    {
        public ResetAdapterStatusReply()
            : base(Enum.MessageType.ResetAdapterStatusReply)
        {
        }

    }
}
