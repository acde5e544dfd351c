/*
 * Field-less request tagged StopScanRequest; only the base type, context id and Success travel.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class StopScanRequest : VirtualChannelMessageBase
    {
        public StopScanRequest()
            : base(Enum.MessageType.StopScanRequest)
        {
        }
    }
}
