/*
 * Splits bytes into a two-byte header (frame id, then packet id) and a payload; Pack joins them
 * back in the same order.
 */
namespace DorlaDex.Common.TransferService.Core.Models;

using System;

public class Frame
{
    public const int FrameHeaderLength = 2;

    public short FrameId { get; set; }

    public short PacketId { get; set; }

    public byte[] FrameData { get; set; }

    public Frame()
    {
    }

    public Frame(byte[] data)
    {
        if (data != null)
        {
            this.FrameId = data[0];
            this.PacketId = data[1];

            // Input must hold at least the two header bytes; exactly two leaves FrameData empty.
            this.FrameData = new byte[data.Length - FrameHeaderLength];
            Buffer.BlockCopy(data, FrameHeaderLength, this.FrameData, 0, data.Length - FrameHeaderLength);
        }
    }

    public byte[] Pack()
    {
        var data = new byte[FrameHeaderLength + this.FrameData.Length];

        // Only the low byte is kept: a FrameId of 300 packs as 44.
        data[0] = (byte)this.FrameId;
        data[1] = (byte)this.PacketId;

        Buffer.BlockCopy(this.FrameData, 0, data, FrameHeaderLength, this.FrameData.Length);

        return data;
    }
}
