/*
 * Request tagged IsDeviceConnectedRequest with one deviceAddress, the same shape as
 * IsConnectedRequest but a distinct message type.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class IsDeviceConnectedRequest : VirtualChannelMessageBase
    {
        public IsDeviceConnectedRequest()
            : base(Enum.MessageType.IsDeviceConnectedRequest)
        {
        }

        public ulong deviceAddress { get; set; }
    }
}
