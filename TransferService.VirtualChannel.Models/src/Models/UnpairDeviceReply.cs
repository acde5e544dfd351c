/*
 * Field-less reply tagged UnpairDeviceReply; the inherited Success flag is its only result.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class UnpairDeviceReply : VirtualChannelMessageBase
    {
        public UnpairDeviceReply()
            : base(Enum.MessageType.UnpairDeviceReply)
        {
        }

    }
}
