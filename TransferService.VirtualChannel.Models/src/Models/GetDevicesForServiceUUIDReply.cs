/*
 * Reply tagged GetDevicesForServiceUUIDReply returning a DeviceInfo list named availableDevices,
 * the same list shape AvailableDevicesReply uses but without a CommsType.
 */
using System;
using System.Collections.Generic;
using DorlaDex.Common.TransferService.Core.Models;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetDevicesForServiceUUIDReply : VirtualChannelMessageBase
    {
        public GetDevicesForServiceUUIDReply()
            : base(Enum.MessageType.GetDevicesForServiceUUIDReply)
        {
        }

        public List<DeviceInfo> availableDevices { get; set; }

    }
}
