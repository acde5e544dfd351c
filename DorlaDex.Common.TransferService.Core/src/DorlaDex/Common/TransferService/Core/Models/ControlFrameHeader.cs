/*
 * Encodes and decodes the fixed 7-byte control frame header. The layout is one endpoint byte, then
 * a 16-bit packet length and a 32-bit CRC, both in network (big-endian) order. The byte-array
 * constructor reads exactly the layout that Pack writes.
 */
using System;
using System.Net;
using DorlaDex.Common.TransferService.Core.Enum;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public class ControlFrameHeader
    {
        public DeviceEndpointType EndpointType { get; set; }
        public Int16 PacketLength { get; set; }
        public UInt32 PacketCRC32 { get; set; }

        public ControlFrameHeader()
        {
        }

        public ControlFrameHeader(byte[] data)
        {
            // Null input, or input of any length other than 7, leaves all three properties at
            // their defaults instead of throwing.
            if ((data != null) && (data.Length == ControlFrameHeaderLength))
            {
                EndpointType = (DeviceEndpointType)data[0];

                var bufferPacketLength = new byte[2];
                var bufferPacketCRC32 = new byte[4];

                Buffer.BlockCopy(data, 1, bufferPacketLength, 0, 2);
                Buffer.BlockCopy(data, 3, bufferPacketCRC32, 0, 4);

                // On a little-endian host NetworkToHostOrder swaps the bytes. For example, bytes
                // 01 2C give 0x2C01, which is swapped to a length of 300.
                var netPacketLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(bufferPacketLength, 0));
                var netPacketCRC32 = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(bufferPacketCRC32, 0));


                PacketLength = netPacketLength;
                // The CRC is read as a signed Int32 and cast back without a range check, so
                // 0xFFFFFFFF passes through -1 and comes back unchanged.
                PacketCRC32 = (UInt32)netPacketCRC32;
            }
        }


        public byte[] Pack()
        {
            var data = new byte[ControlFrameHeaderLength];

            var bufferEndPointType = (byte)EndpointType;
            var bufferPacketLength = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(PacketLength));
            // Casting to int keeps the bit pattern, which lets HostToNetworkOrder swap the CRC's
            // bytes.
            var bufferPacketCRC32 = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)PacketCRC32));

            data[0] = bufferEndPointType;

            var currentLength = 1;

            Buffer.BlockCopy(bufferPacketLength, 0, data, currentLength, bufferPacketLength.Length);
            currentLength += bufferPacketLength.Length;

            Buffer.BlockCopy(bufferPacketCRC32, 0, data, currentLength, bufferPacketCRC32.Length);

            return data;
        }


        public const int ControlFrameHeaderLength = 7; // 1:2:4 sizeof(byte, int16, uint32)
    }
}
