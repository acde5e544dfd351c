/*
 * Carries one status event: the device address it came from, the packet status, and the packet it
 * concerns.
 */
namespace DorlaDex.Common.TransferService.Core.Models
{
    using DorlaDex.Common.TransferService.Core.Models;

    public class StatusReceivedArgs
    {
        public ulong DeviceAddress { get; set; }

        public PacketStatus PacketStatus { get; set; }

        public Packet Packet { get; set; }
    }
}
