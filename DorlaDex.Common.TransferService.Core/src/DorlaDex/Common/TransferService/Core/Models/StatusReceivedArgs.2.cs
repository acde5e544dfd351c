/*
 * Event payload that pairs a device address with a decoded PacketStatus and a Packet.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class StatusReceivedArgs
    {
        public UInt64 DeviceAddress { get; set; }

        public PacketStatus PacketStatus { get; set; }

        public Packet Packet { get; set; }
    }
}
