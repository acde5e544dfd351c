/*
 * Reads and writes a status record made of a status byte, a packet id byte, then up to eight
 * bitmap bytes. GetMissingFrameIds turns each set bitmap bit into a frame id, counting from 1.
 */
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.Utilities;

namespace DorlaDex.Common.TransferService.Core.Models;

using System;
using System.Collections.Generic;

public class PacketStatus
{
    public ulong DeviceAddress { get; set; }

    public PacketStatusType Status { get; set; }

    public short PacketId { get; set; }

    public byte[] BitmapData { get; set; }

    public PacketStatus()
    {

    }

    public PacketStatus(ulong deviceAddress, byte[] data)
    {
        this.DeviceAddress = deviceAddress;

        if (data != null)
        {
            this.Status = (PacketStatusType)data[0];
            // Read from one byte, so the packet id is 0 to 255.
            this.PacketId = data[1];
            
            var bitmap = new byte[0];
            if (data.Length > 2)
            {
                // Capped at 8 bytes: a 12-byte input keeps bytes 2 to 9, giving frame ids 1 to 64.
                var length = Math.Min(8, data.Length - 2);
                bitmap = new byte[length];
                Buffer.BlockCopy(data, 2, bitmap, 0, length);
            }

            // Input holding only the status and id leaves an empty bitmap, so no frames are
            // reported missing.
            this.BitmapData = bitmap;
        }
    }

    public byte[] Pack()
    {
        var bitmapLength = 0;

        if (this.BitmapData != null)
        {
            bitmapLength = this.BitmapData.Length;
        }
        
        var data = new byte[2 + bitmapLength];

        data[0] = (byte)this.Status;
        data[1] = (byte)this.PacketId;

        if (bitmapLength > 0)
        {
            Buffer.BlockCopy(this.BitmapData, 0, data, 2, this.BitmapData.Length);
        }

        return data;
    }

    public List<int> GetMissingFrameIds()
    {
        var missingFrames = new List<int>();
        // BitmapData must be set before this call; a 2-byte bitmap checks ids 1 to 16.
        var maxFrames = this.BitmapData.Length * 8;

        for (var i = 1; i <= maxFrames; i++)
        {
            if (AsBitmap.IsBitSet(this.BitmapData, 0, i))
            {
                missingFrames.Add(i);
            }
        }
        
        return missingFrames;
    }
}
