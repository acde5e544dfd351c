/*
 * Result states for one packet transfer; numbering starts at 1, so an unset value (0) matches no
 * member.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Enum
{
    public enum PacketStatusType
    {
        Acknowledge = 1, // Packet was acknowledged
        Incomplete = 2,  // Packet is incomplete - error during transfer
        Complete = 3, // Packet is complete
        ErrorChecksum = 4, // Checksum is incorrect
        ErrorNoStartFrame = 5 // No start frame
    }
}
