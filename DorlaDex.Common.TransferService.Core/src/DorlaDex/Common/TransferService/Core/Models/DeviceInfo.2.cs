/*
 * Serializable description of a device. It holds an id, address and name, the signal strength as
 * text, pairing, advertising, connectable and connected flags, a seconds value and a count.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Models
{
    [Serializable]
    public class DeviceInfo
    {
        public string Id { get; set; }
        public UInt64 Address { get; set; }
        public string Name { get; set; }
        public string SignalStrength { get; set; }
        public bool IsPaired { get; set; }
        public bool IsAdvertising { get; set; }
        public bool IsConnectable { get; set; }
        public bool IsConnected { get; set; }
        public Double SecondsLastUpdated { get; set; }
        public int Count { get; set; }
    }
}
