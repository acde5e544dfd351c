/*
 * Request tagged StartScanRequest with two bool options, ShowPairedDevices and Clear, both false
 * unless the sender sets them.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class StartScanRequest : VirtualChannelMessageBase
    {
        public StartScanRequest()
            : base(Enum.MessageType.StartScanRequest)
        {
        }

        public bool ShowPairedDevices { get; set; }

        public bool Clear { get; set; }
    }
}
