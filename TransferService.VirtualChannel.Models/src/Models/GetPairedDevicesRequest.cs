/*
 * Field-less request tagged GetPairedDevicesRequest; it carries only the inherited base values.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetPairedDevicesRequest : VirtualChannelMessageBase
    {
        public GetPairedDevicesRequest()
            : base(Enum.MessageType.GetPairedDevicesRequest)
        {
        }

    }
}
