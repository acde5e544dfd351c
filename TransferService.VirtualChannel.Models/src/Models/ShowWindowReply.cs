/*
 * Field-less reply tagged ShowWindowReply; the inherited Success flag is its only result.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ShowWindowReply : VirtualChannelMessageBase
    {
        public ShowWindowReply()
            : base(Enum.MessageType.ShowWindowReply)
        {
        }
    }
}
