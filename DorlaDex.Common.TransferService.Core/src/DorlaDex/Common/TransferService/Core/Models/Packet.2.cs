/*
 * Groups a packet id with its control frame header and its list of frames.
 */
using System;
using System.Collections.Generic;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class Packet
    {
        public Int16 PacketId { get; set; }
        public ControlFrameHeader ControlFrameHeader { get; set; }
        public List<Frame> ListFrames { get; set; }
    }
}
