/*
 * Request tagged AvailableDevicesRequest by its constructor, carrying a single showPairedDevices
 * bool.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class AvailableDevicesRequest : VirtualChannelMessageBase
    {
        public AvailableDevicesRequest()
            : base(Enum.MessageType.AvailableDevicesRequest)
        {
        }

        public bool showPairedDevices { get; set; }
    }
}
