/*
 * Adds the received Packet to the partial PacketReceivedArgs.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Models
{

    public partial class PacketReceivedArgs
    {
        public Packet Packet { get; set; }
    }
}
