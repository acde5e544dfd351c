/*
 * Field-less reply tagged SendCommandReply; the inherited Success flag is its only result value.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class SendCommandReply : VirtualChannelMessageBase
    {
        public SendCommandReply()
            : base(Enum.MessageType.SendCommandReply)
        {

        }
        
    }
}
