/*
 * Field-less reply tagged StopScanReply; the inherited Success flag is its only result.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class StopScanReply : VirtualChannelMessageBase
    {
        public StopScanReply()
            : base(Enum.MessageType.StopScanReply)
        {
        }

    }
}
