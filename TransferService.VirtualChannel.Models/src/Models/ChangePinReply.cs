/*
 * Field-less reply tagged ChangePinReply; the inherited Success flag is its only result.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ChangePinReply : VirtualChannelMessageBase
    {
        public ChangePinReply()
            : base(Enum.MessageType.ChangePinReply)
        {
        }

    }
}
