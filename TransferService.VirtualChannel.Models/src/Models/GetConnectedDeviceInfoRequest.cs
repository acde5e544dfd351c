/*
 * Request tagged GetConnectedDeviceInfoRequest that names the device by deviceAddress; the base
 * gives it a fresh context id.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetConnectedDeviceInfoRequest : VirtualChannelMessageBase
    {
        public GetConnectedDeviceInfoRequest()
            : base(Enum.MessageType.GetConnectedDeviceInfoRequest)
        {
        }

        public ulong deviceAddress { get; set; }

    }
}
