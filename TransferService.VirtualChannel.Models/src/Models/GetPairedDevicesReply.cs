/*
 * Reply tagged GetPairedDevicesReply returning a PairedDevices list of DeviceInfo, left null until
 * a sender assigns it; construction takes a new context id.
 */
using System;
using System.Collections.Generic;
using DorlaDex.Common.TransferService.Core.Models;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetPairedDevicesReply : VirtualChannelMessageBase
    {
        public GetPairedDevicesReply()
            : base(Enum.MessageType.GetPairedDevicesReply)
        {
        }
        public List<DeviceInfo> PairedDevices { get; set; }
    }
}
