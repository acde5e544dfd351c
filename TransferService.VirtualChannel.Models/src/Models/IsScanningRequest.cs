/*
 * Field-less request tagged IsScanningRequest; it names no device and carries only base values.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class IsScanningRequest : VirtualChannelMessageBase
    {
        public IsScanningRequest()
            : base(Enum.MessageType.IsScanningRequest)
        {

        }
    }
}
