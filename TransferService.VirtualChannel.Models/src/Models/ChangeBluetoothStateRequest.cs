/*
 * Request tagged ChangeBluetoothStateRequest carrying a single bluetoothState bool; construction
 * also assigns a new context id.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ChangeBluetoothStateRequest : VirtualChannelMessageBase
    {
        public ChangeBluetoothStateRequest()
            : base(Enum.MessageType.ChangeBluetoothStateRequest)
        {
        }

        public bool bluetoothState { get; set; }

    }
}
