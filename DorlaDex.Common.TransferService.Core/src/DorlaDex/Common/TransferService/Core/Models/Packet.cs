/*
 * Groups a packet id with its control frame header and its list of frames.
 */
using System.Collections.Generic;

namespace DorlaDex.Common.TransferService.Core.Models;

public class Packet
{
    public short PacketId { get; set; }

    public ControlFrameHeader ControlFrameHeader { get; set; }

    public List<Frame> ListFrames { get; set; }
}
