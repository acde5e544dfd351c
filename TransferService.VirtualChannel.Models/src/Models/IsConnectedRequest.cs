/*
 * Request tagged IsConnectedRequest naming the device to check by deviceAddress; construction
 * assigns the next context id.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class IsConnectedRequest : VirtualChannelMessageBase
    {
        public IsConnectedRequest()
            : base(Enum.MessageType.IsConnectedRequest)
        {
        }
        public ulong deviceAddress { get; set; }
    }
}
