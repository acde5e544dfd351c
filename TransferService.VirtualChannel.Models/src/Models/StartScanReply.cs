/*
 * Field-less reply tagged StartScanReply; the inherited Success flag is its only result.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class StartScanReply : VirtualChannelMessageBase
    {
        public StartScanReply()
            : base(Enum.MessageType.StartScanReply)
        {
        }

    }
}
