/*
 * Reply tagged GetBluetoothStateReply carrying one bluetoothState bool, the same shape
 * ChangeBluetoothStateRequest sends.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetBluetoothStateReply : VirtualChannelMessageBase
    {
        public GetBluetoothStateReply()
            : base(Enum.MessageType.GetBluetoothStateReply)
        {
        }

        public bool bluetoothState { get; set; }
    }
}
