/*
 * Reply message whose constructor tags it AvailableDevicesReply and takes a new context id from
 * the base; it carries the found DeviceInfo list and a CommsType.
 */
using System;
using System.Collections.Generic;
using DorlaDex.Common.TransferService.Core.Models;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class AvailableDevicesReply : VirtualChannelMessageBase
    {
        public AvailableDevicesReply()
            : base(Enum.MessageType.AvailableDevicesReply)
        {
        }

        public List<DeviceInfo> AvailableDevices { get; set; }
        public DorlaDex.Common.TransferService.Core.Enum.CommsType CommsType { get; set; }

    }
}
