/*
 * Reply tagged GetConnectedDeviceInfoReply holding a single DeviceInfo, which stays null unless
 * the sender sets it.
 */
using System;
using DorlaDex.Common.TransferService.Core.Models;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetConnectedDeviceInfoReply : VirtualChannelMessageBase
    {
        public GetConnectedDeviceInfoReply()
            : base(Enum.MessageType.GetConnectedDeviceInfoReply)
        {
        }

        public DeviceInfo device { get; set; }

    }
}
