/*
 * Request tagged ShowPairedDevicesRequest with one showPairedDevices bool, the same field
 * AvailableDevicesRequest carries under another type tag.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ShowPairedDevicesRequest : VirtualChannelMessageBase
    {
        public ShowPairedDevicesRequest()
            : base(Enum.MessageType.ShowPairedDevicesRequest)
        {
        }

        public bool showPairedDevices { get; set; }
    }
}
