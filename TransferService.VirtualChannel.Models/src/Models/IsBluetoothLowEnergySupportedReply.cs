/*
 * Reply tagged IsBluetoothLowEnergySupportedReply with one IsSupported bool, which reads false
 * unless the sender sets it.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class IsBluetoothLowEnergySupportedReply : VirtualChannelMessageBase
    {
        public IsBluetoothLowEnergySupportedReply()
            : base(Enum.MessageType.IsBluetoothLowEnergySupportedReply)
        {
        }

        public bool IsSupported { get; set; }
    }
}
