/*
 * Request tagged DeviceInfoRequest that asks about one device, named by its 64-bit deviceAddress.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class DeviceInfoRequest : VirtualChannelMessageBase
    {
        public DeviceInfoRequest()
            : base(Enum.MessageType.DeviceInfoRequest)
        {
        }

        public ulong deviceAddress { get; set; }
    }
}
