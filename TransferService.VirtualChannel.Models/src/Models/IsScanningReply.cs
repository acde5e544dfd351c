/*
 * Reply tagged IsScanningReply with a single isScanning bool, false by default.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class IsScanningReply : VirtualChannelMessageBase
    {
        public IsScanningReply()
            :base(Enum.MessageType.IsScanningReply)
        {
        }

        public bool isScanning { get; set; }
    }
}
