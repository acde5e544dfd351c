/*
 * Splits a frame into a 2-byte header (frame id, then packet id) followed by a payload, and Pack
 * rebuilds the same layout. The ids are Int16 but travel as one byte each, so Pack drops their
 * high byte; for example, 300 becomes 44.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class Frame
    {
        public Int16 FrameId { get; set; }
        public Int16 PacketId { get; set; }
        public byte[] FrameData { get; set; }

        public Frame()
        {
        }

        public Frame(byte[] data)
        {
            if (data != null)
            {
                FrameId = data[0];
                PacketId = data[1];
                // A 0- or 1-byte array throws here or on the index reads above, while null leaves
                // every property unset.
                FrameData = new byte[data.Length - FrameHeaderLength]; ;
                Buffer.BlockCopy(data, FrameHeaderLength, FrameData, 0, data.Length - FrameHeaderLength);
            }
        }
        public byte[] Pack()
        {
            byte[] data = new byte[FrameHeaderLength + FrameData.Length];

            data[0] = (byte)FrameId;
            data[1] = (byte)PacketId;

            Buffer.BlockCopy(FrameData, 0, data, FrameHeaderLength, FrameData.Length);
            return data;
        }

        public const int FrameHeaderLength = 2;
    }
}
