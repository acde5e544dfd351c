/*
 * Field-less reply tagged ChangeBluetoothStateReply, so the inherited Success flag is its only
 * result value.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class ChangeBluetoothStateReply: VirtualChannelMessageBase
    {
        public ChangeBluetoothStateReply()
            : base(Enum.MessageType.ChangeBluetoothStateReply)
        {
        }

    }
}
