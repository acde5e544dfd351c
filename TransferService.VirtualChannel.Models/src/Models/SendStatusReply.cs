/*
 * Field-less reply tagged SendStatusReply; the inherited Success flag is its only result.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class SendStatusReply : VirtualChannelMessageBase
    {
        public SendStatusReply()
            : base(Enum.MessageType.SendStatusReply)
        {
        }

    }
}
