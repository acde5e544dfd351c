/*
 * Field-less request tagged IsBluetoothLowEnergySupportedRequest; it names no device, carrying
 * only the base type, context id and Success.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class IsBluetoothLowEnergySupportedRequest : VirtualChannelMessageBase
    {
        public IsBluetoothLowEnergySupportedRequest()
            : base(Enum.MessageType.IsBluetoothLowEnergySupportedRequest)
        {
        }

    }
}
