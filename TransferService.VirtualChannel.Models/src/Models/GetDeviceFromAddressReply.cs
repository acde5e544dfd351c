/*
 * Reply tagged GetDeviceFromAddressReply carrying one DeviceInfo, the same shape as
 * GetConnectedDeviceInfoReply but under a different type tag.
 */
using System;
using DorlaDex.Common.TransferService.Core.Models;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetDeviceFromAddressReply : VirtualChannelMessageBase
    {
        public GetDeviceFromAddressReply()
            : base(Enum.MessageType.GetDeviceFromAddressReply)
        {
        }


        public DeviceInfo device { get; set; }

    }
}
