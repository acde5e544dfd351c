/*
 * Field-less reply tagged DisconnectReply; the inherited Success flag is its only result.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class DisconnectReply : VirtualChannelMessageBase
    {
        public DisconnectReply()
            : base( Enum.MessageType.DisconnectReply)
        {
        }

    }
}
