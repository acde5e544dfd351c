/*
 * Holds the CheckPacketsRequest message, which sends a deviceAddress and a lastRequested value,
 * and DevicePacket, the list entry type that CheckPacketsReply returns.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    /// <summary>
    /// Plain entry with no message base, so it gets no type tag or context id.
    /// </summary>
    [Serializable]
    public class DevicePacket
    {
        public ulong deviceAddress { get; set; }
        public long added { get; set; }
        public DorlaDex.Common.TransferService.Core.Models.Packet packet { get; set; }
        public DorlaDex.Common.TransferService.Core.Enum.DeviceEndpointType? deviceEndpointType { get; set; }
        public byte[] payload { get; set; }
        public DevicePacket()
        {

        }
    }
    [Serializable]
    public class CheckPacketsRequest : VirtualChannelMessageBase
    {
        public CheckPacketsRequest()
            :base(Enum.MessageType.CheckPacketsRequest)
        {
        }

        public ulong deviceAddress { get; set; }
        public long lastRequested { get; set; }
    }
}
