/*
 * Request tagged UnpairDeviceRequest naming the device to unpair by its 64-bit deviceAddress.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class UnpairDeviceRequest : VirtualChannelMessageBase
    {
        public UnpairDeviceRequest()
            : base(Enum.MessageType.UnpairDeviceRequest)
        {
        }

        public ulong deviceAddress { get; set; }
    }
}
