/*
 * Request tagged IsDeviceConnectingRequest naming one device by its 64-bit deviceAddress; the base
 * constructor stamps a new context id.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class IsDeviceConnectingRequest : VirtualChannelMessageBase
    {
        public IsDeviceConnectingRequest()
            : base(Enum.MessageType.IsDeviceConnectingRequest)
        {
        }
        public ulong deviceAddress { get; set; }

    }
}
