using System;

namespace DorlaDex.Common.TransferService.Core.Models
{

    /// <summary>
    /// Event data for a packet received from the device with the given address.
    /// </summary>
    public class PacketReceivedArgs
    {
        public UInt64 DeviceAddress { get; set; }
        public Packet Packet { get; set; }
    }
}
