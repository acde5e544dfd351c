/*
 * Encodes a packet status as a status byte, a packet id byte and up to eight bitmap bytes, and the
 * byte-array constructor reads that layout back. GetMissingFrameIds converts the bitmap into frame
 * ids by testing bits numbered from 1 through AsBitmap.IsBitSet.
 */
using System;
using System.Collections.Generic;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.Utilities;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class PacketStatus
    {
        public UInt64 DeviceAddress { get; set; }
        public PacketStatusType Status { get; set; }
        public Int16 PacketId { get; set; }
        public byte[] BitmapData { get; set; }

        public PacketStatus()
        {
        }

        public PacketStatus(UInt64 deviceAddress, byte[] data)
        {
            DeviceAddress = deviceAddress;
            if (data != null)
            {
                Status = (PacketStatusType)data[0];
                // Only the low byte of the id is carried, so it always decodes as 0 to 255.
                PacketId = data[1];
                var length = 0;
                if (data.Length > 2)
                    length = Math.Min(8, data.Length - 2);

                var bitmapData = new byte[length];
                Buffer.BlockCopy(data, 2, bitmapData, 0, length);

                BitmapData = bitmapData;
            }
        }

        public byte[] Pack()
        {

            // Pack does not apply the 8-byte cap, so a longer BitmapData set directly is written
            // in full, and a null bitmap writes only the two header bytes.
            var bitmapDataLength = 0;
            if (BitmapData != null)
            {
                bitmapDataLength = BitmapData.Length;
            }
            var data = new byte[2 + bitmapDataLength];

            data[0] = (byte)Status;
            data[1] = (byte)PacketId;
            if (bitmapDataLength > 0)
            {
                Buffer.BlockCopy(BitmapData, 0, data, 2, BitmapData.Length);
            }
            return data;
        }

        public List<int> GetMissingFrameIds()
        {
            var result = new List<int>();
            // An 8-byte bitmap checks ids 1 to 64, and every id whose bit is set is returned. A
            // null BitmapData, as left by the parameterless constructor, throws here.
            var frameCount = BitmapData.Length * 8;

            for (int x = 1; x <= frameCount; ++x)
            {
                if (AsBitmap.IsBitSet(BitmapData, 0, x))
                {
                    result.Add(x);
                }
            }

            return result;
        }

    }
}
