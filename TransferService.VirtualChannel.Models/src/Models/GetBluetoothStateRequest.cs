/*
 * Field-less request tagged GetBluetoothStateRequest; it carries only the inherited type, context
 * id and Success.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    [Serializable]
    public class GetBluetoothStateRequest : VirtualChannelMessageBase
    {
        public GetBluetoothStateRequest()
            : base(Enum.MessageType.GetBluetoothStateRequest)
        {
        }

    }
}
